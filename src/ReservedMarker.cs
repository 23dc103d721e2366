/// <summary>
/// Messenger message: shows or hides the users-online panel (sent by the market's users-online
/// button, received by UsersOnlineViewModel).
/// </summary>
internal class ReservedMarker
{
}
