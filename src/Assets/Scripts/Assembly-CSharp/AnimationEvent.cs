/*
 * Holds at most one pending callback. Each Invoke runs it and drops it once numActions calls have
 * been made, and CheckForTimeOut, polled every frame, forces an Invoke when too much time passes.
 * Set first runs any callback still pending before storing the new one, while Clear drops it
 * without running it.
 */
using System;
using UnityEngine;

class AnimationEvent {
    private string name;
    private string caller = "";
    private float timeOut;
    private Action callback;
    private int numActions;
    private float time;
    private float? overrideTimeOut;

    public AnimationEvent(string name, float timeOut) {
        this.name = name;
        this.timeOut = timeOut;
    }

    public void Set(Action callback, int numActions = 1, float? overrideTimeOut = null) {
        if(this.callback != null) {
            Debug.LogError("calling previous event callback, previous caller: " + caller);
            this.callback();
        }
        this.callback = callback;
        this.time = 0f;
        this.numActions = numActions;
        this.overrideTimeOut = overrideTimeOut;
    }

    public void Clear() {
        callback = null;
        numActions = 0;
        time = 0f;
    }

    public void Invoke() {
        if(callback == null) {
            return;
        }
        numActions--;
        Action temp = callback;
        if(numActions == 0) {
            callback = null;
        }
        if(temp != null) {
            temp();
        }
    }

    public void CheckForTimeOut() {
        if(callback == null) {
            return;
        }
        time += Time.deltaTime;
        // Time is counted in seconds of frame delta since Set. A null overrideTimeOut falls back
        // to the constructor's timeOut.
        if(time > (overrideTimeOut ?? timeOut)) {
            Debug.LogError("The callback timed out: " + name + " caller: " + caller);
            Invoke();
        }
    }
}
