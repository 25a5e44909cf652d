/*
 * Title kinds for contacts; women are split by marital status, values set explicitly.
 */
namespace DuplicateRemover {
using Redemption;

internal static partial class MergeDR {
    enum EContactTitleType {
        cttUnknown = 0,
        cttMan = 1,
        cttWomanUnknown = 2,
        cttWomanUnmarried = 3,
        cttWomanMarried = 4,
        cttDoctor = 6,
        cttProfessor = 5,
    }
}
}
