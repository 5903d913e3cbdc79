/*
 * Row shape of the settings table that DB_Queries creates, reads, inserts and clears.
 */
using System;

namespace Civic.AppDatabase
{
	public class tbl_Settings
    {
		public Guid USER_ID { get; set; }
		public string USER_NAME { get; set; }
		public string Token { get; set; }
		public string UserType { get; set; }
		public int PickerValue { get; set; }
	}

}
