using DataLibrary.Models;

namespace DevSesh.Method;

public static class Tools
{
    #region SORTING
    // Sorts in place by ClockIn: "newest" puts the latest session first, "oldest" the earliest.
    // Any other key leaves the order as it is.
    public static void SortModelCollection(List<SessionModel> list, string key)
    {
        if (key == "newest") list.Sort((a, b) => Nullable.Compare(b.ClockIn, a.ClockIn));
        else if (key == "oldest") list.Sort((a, b) => Nullable.Compare(a.ClockIn, b.ClockIn));
    }
    #endregion SORTING
}
