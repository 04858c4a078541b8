/// <summary>
/// In order of size: the panel steps one state up or down.
/// </summary>
public enum FriendsPanelState
{
	Closed,
	Minimized,
	Opened
}
