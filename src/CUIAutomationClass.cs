using System.Runtime.InteropServices;

/// <summary>
/// CLSID_CUIAutomation. Create it through CUIAutomation.
/// </summary>
[ComImport]
[Guid("FF48DBA4-60EF-4201-AA87-54103EEF594E")]
[ClassInterface(ClassInterfaceType.None)]
public class CUIAutomationClass
{
}
