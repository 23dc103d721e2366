using System.Runtime.InteropServices;

/// <summary>
/// The UI Automation object of every Windows version; new CUIAutomation() creates
/// CUIAutomationClass and returns it as IUIAutomation.
/// </summary>
[ComImport]
[Guid("30CBE57D-D9D0-452A-AB13-7AC5AC4825EE")]
[CoClass(typeof(CUIAutomationClass))]
public interface CUIAutomation : IUIAutomation
{
}
