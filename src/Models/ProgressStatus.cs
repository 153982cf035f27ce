/*
 * Progress states; None is zero, so an unset status reads as None.
 */
namespace AnalyzeUI.Engine.Models;

public enum ProgressStatus
{
    None = 0,

    Waiting = 1,

    Working = 2,

    Failed = 3,

    Successful = 4
}
