/// <summary>
/// Declares an empty class; it has no fields, properties or methods.
/// </summary>
public class PS4StorageInternal
{
}
