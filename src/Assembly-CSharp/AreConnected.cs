public delegate bool AreConnected(int x1, int y1, int x2, int y2);
