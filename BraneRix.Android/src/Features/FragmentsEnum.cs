namespace BraneRix.Android.Features
{
    /// <summary>
    /// The screens of the content frame; each name is also the fragment's tag.
    /// </summary>
    public enum FragmentsEnum
    {
        Home,
        AR,
        Contact
    }
}
