/// <summary>
/// What a ban entry matches: the client's address or the character's name.
/// </summary>
internal enum BanType
{
    Ip,
    User
}
