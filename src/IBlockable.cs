/// <summary>
/// Marks things a shield can block, such as bullets.
/// </summary>
public interface IBlockable {
}
