using System.Runtime.InteropServices;

/// <summary>
/// The UI Automation object of Windows 8 and later; new CUIAutomation8() throws COMException
/// where the class is not registered. The object is used through IUIAutomation, whose IID this
/// interface carries, so the cast after creation cannot fail.
/// </summary>
[ComImport]
[Guid("30CBE57D-D9D0-452A-AB13-7AC5AC4825EE")]
[CoClass(typeof(CUIAutomation8Class))]
public interface CUIAutomation8 : IUIAutomation
{
}
