// Stand-in for the platform's batch types as its own code names them (BatchTypeEnum), numbered
// as StaticValues.BatchType numbers them.
namespace Xiap.Framework.Common
{
    using Xiap.Metadata.Data.Enums;

    public enum BatchTypeEnum : short
    {
        SchedulePAndT = (short)StaticValues.BatchType.SchedulePAndT,
        ScheduleF = (short)StaticValues.BatchType.ScheduleF,
        AutomaticBankStatementLoad = (short)StaticValues.BatchType.AutomaticBankStatementLoad
    }
}
