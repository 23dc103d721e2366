/// <summary>
/// Signature for handlers that receive a key hook event together with its sender and
/// KeyHookEventArgs.
/// </summary>
internal delegate void HookEventHandler(object sender, KeyHookEventArgs args);
