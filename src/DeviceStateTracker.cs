/// <summary>
/// Where the user left the windows of this device (DeviceSettings.json "State"): AppBootstrap hands
/// it the state, which the pages read from the device settings themselves.
/// </summary>
internal class DeviceStateTracker
{
    public void Initialize(DeviceViewState state)
    {
    }
}
