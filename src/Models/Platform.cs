/*
 * Platform kinds with explicit values; None is zero and so the default.
 */
namespace AnalyzeUI.Engine.Models;

public enum Platform
{
    None = 0,

    iOS = 1,

    Android = 2,

    Cloud = 3,

    SmartCard = 4,

    IoT = 5
}
