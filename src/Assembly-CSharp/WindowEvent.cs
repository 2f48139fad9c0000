/// <summary>
/// Parameterless void delegate for window event handlers.
/// </summary>
public delegate void WindowEvent();
