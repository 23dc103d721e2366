/*
 * Native RECT layout of four sequential ints; for example, left 10 and right 50 give a width of
 * 40.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 4)]
[TypeIdentifier("944de083-8fb8-45cf-bcb7-c477acb2f897", "UIAutomationClient.tagRECT")]
public struct tagRECT
{
    public int left;
    public int top;
    public int right;
    public int bottom;
}
