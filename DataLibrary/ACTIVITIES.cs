namespace DataLibrary;

// activities written to the activity log
public enum ACTIVITIES
{
    DISPLAYED_AD
}
