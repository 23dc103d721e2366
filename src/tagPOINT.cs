/*
 * Native POINT layout of two sequential 32-bit ints, passed by value to ElementFromPoint.
 */
using System.Runtime.InteropServices;

[TypeIdentifier("944de083-8fb8-45cf-bcb7-c477acb2f897", "UIAutomationClient.tagPOINT")]
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct tagPOINT
{
    public int x;
    public int y;
}
