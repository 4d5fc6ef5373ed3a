/// <summary>
/// Mutable pair of two values, constructible only inside this assembly.
/// </summary>
public class Tuple<T1, T2> {
    internal Tuple(T1 first, T2 second) {
        First  = first;
        Second = second;
    }

    public T1 First { get; set; }

    public T2 Second { get; set; }
}
