/// <summary>
/// Kind of a catalog record; it decides which slot of the record packet carries its text.
/// </summary>
internal enum TextSlot
{
    Second,
    First
}
