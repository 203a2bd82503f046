/*
 * Carries a stored Schedule F run's settings back to callers of GetScheduleFRunDetails. Every
 * member has EmitDefaultValue set to false, so nulls are left out of the serialized data contract.
 */
using System;
using System.Runtime.Serialization;

namespace TeldeLix.ScheduleExtract
{
	[DataContract]
	public class ScheduleFExtractRequest
	{
		/// <summary>
		/// ScheduleFRunID is a plain long, so a value of 0 is also omitted when serialized and
		/// reads back as 0.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public long ScheduleFRunID { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string ScheduleFType { get; set; }

		[DataMember(EmitDefaultValue=false)]
		public Nullable<short> ScheduleFRunStatus { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public Nullable<DateTime> ScheduleFRunDate { get; set; }

		[DataMember(EmitDefaultValue=false)]
		public Nullable<int> ScheduleFPeriodStart { get; set; }

		[DataMember(EmitDefaultValue=false)]
		public Nullable<int> ScheduleFPeriodEnd { get; set; }

		[DataMember(EmitDefaultValue=false)]
		public string AccCompanyCode { get; set; }

		[DataMember(EmitDefaultValue=false)]
		public Nullable<short> AgingDateBasis { get; set; }

		[DataMember(EmitDefaultValue=false)]
		public Nullable<int> AgingGraceDaysQS { get; set; }

		[DataMember(EmitDefaultValue=false)]
		public Nullable<int> AgingGraceDaysXL { get; set; }

		[DataMember(EmitDefaultValue=false)]
		public Nullable<int> AgingGraceDaysFC { get; set; }

		[DataMember(EmitDefaultValue=false)]
		public Nullable<bool> IsScheduleFAssumedDataExtracted{ get; set; }

		[DataMember(EmitDefaultValue=false)]
		public Nullable<bool> IsScheduleFCededDataExtracted{ get; set; }

		[DataMember(EmitDefaultValue=false)]
		public string ScheduleFRunReference { get; set; }
	}
}
