/*
 * Serializable enum of two edge directions, S as 0 and W as 1.
 */
using System;

[Serializable]
public enum EdgeDirection
{
    S,
    W
}
