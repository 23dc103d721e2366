/// <summary>
/// Holds where the user left the windows of this device (DeviceSettings.json "State"): the selected
/// tabs, pack, command and scroll position, saved with the device settings.
/// </summary>
internal class DeviceStateTracker
{
    public DeviceState2 State { get; private set; }

    public void Initialize(DeviceState2 state)
    {
        State = state;
    }
}
