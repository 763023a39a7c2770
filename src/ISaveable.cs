/// <summary>
/// Generic contract for reading and replacing a saveable value of type T.
/// </summary>
public interface ISaveable<T>
{
    T GetT();
    void SetT(T data);
}
