/*
 * Names window states; declaration order numbers them Starting 0 through Inactive 3.
 */
namespace dortadex
{
    public enum WindowState
    {
        Starting, Active, Ending, Inactive
    };
}
