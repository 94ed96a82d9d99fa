/// <summary>
/// True when item and query share any set bit, not necessarily all of query's bits.
/// </summary>
public static class DropTypeEnumHelper {
    public static bool HasFlag(this DropType item, DropType query) {
        return (item & query) > 0;
    }
}
