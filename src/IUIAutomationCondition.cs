using System.Runtime.InteropServices;

/// <summary>
/// A search condition made by IUIAutomation; it has no members of its own and is only handed back
/// to FindFirst and FindAll.
/// </summary>
[ComImport]
[Guid("352FFBA8-0973-437C-A61F-F64CAFD81DF9")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]
public interface IUIAutomationCondition
{
}
