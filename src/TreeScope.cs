using System.Runtime.InteropServices;

/// <summary>
/// Bit flags that set the scope of a UI Automation search; Subtree is 7, which is Element 1 plus
/// Children 2 plus Descendants 4.
/// </summary>
[TypeIdentifier("944de083-8fb8-45cf-bcb7-c477acb2f897", "UIAutomationClient.TreeScope")]
public enum TreeScope
{
    TreeScope_None = 0,
    TreeScope_Element = 1,
    TreeScope_Children = 2,
    TreeScope_Descendants = 4,
    TreeScope_Parent = 8,
    TreeScope_Ancestors = 0x10,
    TreeScope_Subtree = 7
}
