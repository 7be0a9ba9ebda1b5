/*
 * Stand-in for Windows' user32.dll on Linux: TopolinkProcess calls MoveWindow on TopoLink's
 * console window. There is no window to move here, so it only reports success.
 * Built by user32.targets into the output folder of the .NET programs that run TopolinkProcess.
 */
int MoveWindow(void *hWnd, int x, int y, int nWidth, int nHeight, int bRepaint)
{
    return 1;
}
