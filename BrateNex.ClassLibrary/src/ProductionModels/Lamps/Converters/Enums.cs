/*
 * Numbers lamp output types, the reasons a lamp fails in processing, and the process jigs. Each
 * enum starts at 1, not 0.
 */
namespace BrateNex.ClassLibrary.ProductionModels.Lamps.Converters;

public enum LampOutputType
{

    /// <summary>
    /// Starting at 1 leaves 0, the default value, unnamed.
    /// </summary>
    LL = 1,
    Tiger,
    Argon

}

public enum LampProcessFailReasons
{
    CRACKED_LAMP = 1,
    ENGRAVE_FAIL,
    GETTER_FAIL,
    BENT_STEM,

    /// <summary>
    /// The explicit 5 and 9 match what counting on from CRACKED_LAMP = 1 already gives.
    /// </summary>
    SINTER_FAIL = 5,
    BURNIN_FAIL,
    MISSING,
    NO_WINDOW,

    OFFSET_WINDOW = 9,
    LOW_OUTPUT,
    NO_STRIKE,
    SHAVE_FAIL,
    /// <summary>
    /// NONE lands on 13 by position, not 0.
    /// </summary>
    NONE,

    DEAD,
    CRACKED_WINDOW,
    COSMETIC,
    BLACK_GETTER,

    HIGH_OUTPUT
}

public enum LampProcessJigs
{
    // Lamp Process Jigs
    ENGRAVER_1 = 1,
    ENGRAVER_2,
    SID,
    VICKY,

    NANCY,
    EGB,
    SPEC_1A,
    SPEC_1B,

    SPEC_2A = 9,
    SPEC_2B,
    JIG_1,
    JIG_3,
    BERNIE_1,

    BERNIE_2,
    BERNIE_3,
    BERNIE_4,
    BERNIE_5,

    BERNIE_6 = 18,
    BERNIE_7,
    BERNIE_8,
    BERNIE_9,

    /// <summary>
    /// The explicit 18 and 22 match the running count, so NONE follows as 23.
    /// </summary>
    BERNIE_10 = 22,
    NONE,
}
