/// <summary>
/// Checked, unchecked and indeterminate states, each with a newly-entered variant, valued 0 to 5.
/// </summary>
public enum filterstate
{
    @checked = 0,
    @unchecked = 1,
    newlychecked = 2,
    newlyunchecked = 3,
    indeterminate = 4,
    newlyindeterminate = 5,
}
