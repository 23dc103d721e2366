using System.Runtime.InteropServices;

/// <summary>
/// CLSID_CUIAutomation8. Create it through CUIAutomation8.
/// </summary>
[ComImport]
[Guid("E22AD333-B25F-460C-83D0-0581107395C9")]
[ClassInterface(ClassInterfaceType.None)]
public class CUIAutomation8Class
{
}
