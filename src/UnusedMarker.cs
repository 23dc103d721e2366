/// <summary>
/// Messenger message: hides the users-online panel (sent by UserListViewModel when it closes or
/// cannot load the list, received by UsersOnlineViewModel).
/// </summary>
internal class UnusedMarker
{
}
