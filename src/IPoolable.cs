//An interface for objects that are are pooled eg. the object can be reused
public interface IPoolable
{
    //Generic reset method
    void Reset();

    //property method
    bool Alive { get; }
}
