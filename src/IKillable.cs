/// <summary>
/// Declares no members, so implementing it adds only a type tag.
/// </summary>
public interface IKillable
{
}
