/*
 * Defines four plain record classes. Each property is a simple get/set wrapper over a private
 * field, and each class overrides ToString to flatten the record into one line. The line is built
 * by concatenating StringTable separator strings and property values in a fixed order. Nothing
 * here parses, validates or shares state: every value is written exactly as stored. A null
 * property adds nothing between its separators, because C# string concatenation treats a null
 * operand as empty. Contact and Shipment choose between two line shapes by comparing their first
 * field with StringTable.Ei(), while Note and Account each build one shape.
 */
using App.Strings;

namespace Records
{
    /// <summary>
    /// Permission group record: a group name and number plus one string flag per access area, and a
    /// signature. Group_num is not written by ToString.
    /// </summary>
    public class Contact
    {
        /// <summary>
        /// Group_name is both the first value written after sZ() and the value ToString compares
        /// with StringTable.Ei() to pick a branch. String == in C# is ordinal and case-sensitive,
        /// so only an exact character-for-character match takes the Th() branch. A name that
        /// differs in case or in surrounding spaces falls to the TS() branch.
        /// </summary>
        private string _Group_name;
        public string Group_name { get => _Group_name; set => _Group_name = value; }
        /// <summary>
        /// Being an int, Group_num holds 0 for any Contact where it was never set, and no code in
        /// this class reads it.
        /// </summary>
        private int _Group_num;
        public int Group_num { get => _Group_num; set => _Group_num = value; }
        /// <summary>
        /// Each access flag is a string written verbatim between its two separators. This class
        /// neither checks nor escapes the value, so whatever text is stored ends up in the line as
        /// is.
        /// </summary>
        private string _Access_debug_mode_state;
        public string Access_debug_mode_state { get => _Access_debug_mode_state; set => _Access_debug_mode_state = value; }
        private string _Access_configuration_state;
        public string Access_configuration_state { get => _Access_configuration_state; set => _Access_configuration_state = value; }

        private string _Access_maintenance_state;
        public string Access_maintenance_state { get => _Access_maintenance_state; set => _Access_maintenance_state = value; }
        private string _Access_daily_execution_state;
        public string Access_daily_execution_state { get => _Access_daily_execution_state; set => _Access_daily_execution_state = value; }
        private string _Access_memory_information_state;
        public string Access_memory_information_state { get => _Access_memory_information_state; set => _Access_memory_information_state = value; }
        private string _Access_group_edit_state;
        public string Access_group_edit_state { get => _Access_group_edit_state; set => _Access_group_edit_state = value; }
        private string _Access_account_status_management;
        public string Access_account_status_management { get => _Access_account_status_management; set => _Access_account_status_management = value; }

        private string _Access_security_log_audit_state;
        public string Access_security_log_audit_state { get => _Access_security_log_audit_state; set => _Access_security_log_audit_state = value; }

        private string _Access_site_management;
        public string Access_site_management { get => _Access_site_management; set => _Access_site_management = value; }

        private string _Access_data_project_management;
        public string Access_data_project_management { get => _Access_data_project_management; set => _Access_data_project_management = value; }

        private string _Access_data_collection_state;
        public string Access_data_collection_state { get => _Access_data_collection_state; set => _Access_data_collection_state = value; }
        private string _Access_sampling_code_management_state;
        public string Access_sampling_code_management_state { get => _Access_sampling_code_management_state; set => _Access_sampling_code_management_state = value; }
        private string _Access_island_number_management_state;
        public string Access_island_number_management_state { get => _Access_island_number_management_state; set => _Access_island_number_management_state = value; }
        private string _Access_system_inspection_management_state;
        public string Access_system_inspection_management_state { get => _Access_system_inspection_management_state; set => _Access_system_inspection_management_state = value; }
        /// <summary>
        /// This flag is the last one preceded by a separator of its own (Tr()). From here on, each
        /// of the fifteen remaining values, Access_calibration_instrument_management_state through
        /// Signature, is preceded by the same StringTable.Eg() call. Those values are therefore
        /// told apart only by their order.
        /// </summary>
        private string _Access_device_inspection_management_state;
        public string Access_device_inspection_management_state { get => _Access_device_inspection_management_state; set => _Access_device_inspection_management_state = value; }
        /// <summary>
        /// This is the first value in the Eg()-separated run. Inserting or removing a field
        /// anywhere in that run shifts the position of every later value, including Signature, by
        /// one. The change must be made identically in both ToString branches.
        /// </summary>
        private string _Access_calibration_instrument_management_state;
        public string Access_calibration_instrument_management_state { get => _Access_calibration_instrument_management_state; set => _Access_calibration_instrument_management_state = value; }
        private string _Access_regulatory_reporting_management_state;
        public string Access_regulatory_reporting_management_state { get => _Access_regulatory_reporting_management_state; set => _Access_regulatory_reporting_management_state = value; }
        private string _Access_device_information_management_state;
        public string Access_device_information_management_state { get => _Access_device_information_management_state; set => _Access_device_information_management_state = value; }
        private string _Access_calibration_log_state;
        public string Access_calibration_log_state { get => _Access_calibration_log_state; set => _Access_calibration_log_state = value; }
        private string _Access_data_correction_state;
        public string Access_data_correction_state { get => _Access_data_correction_state; set => _Access_data_correction_state = value; }
        private string _Access_data_export_state;
        public string Access_data_export_state { get => _Access_data_export_state; set => _Access_data_export_state = value; }
        private string _Access_deviation_audit_state;
        public string Access_deviation_audit_state { get => _Access_deviation_audit_state; set => _Access_deviation_audit_state = value; }
        /// <summary>
        /// The seven extended flags are written consecutively in numeric order, 1 through 7, each
        /// after Eg(), between Access_deviation_audit_state and Signature.
        /// </summary>
        private string _Access_extended_state_1;
        public string Access_extended_state_1 { get => _Access_extended_state_1; set => _Access_extended_state_1 = value; }
        private string _Access_extended_state_2;
        public string Access_extended_state_2 { get => _Access_extended_state_2; set => _Access_extended_state_2 = value; }
        private string _Access_extended_state_3;
        public string Access_extended_state_3 { get => _Access_extended_state_3; set => _Access_extended_state_3 = value; }
        private string _Access_extended_state_4;
        public string Access_extended_state_4 { get => _Access_extended_state_4; set => _Access_extended_state_4 = value; }
        private string _Access_extended_state_5;
        public string Access_extended_state_5 { get => _Access_extended_state_5; set => _Access_extended_state_5 = value; }
        private string _Access_extended_state_6;
        public string Access_extended_state_6 { get => _Access_extended_state_6; set => _Access_extended_state_6 = value; }
        private string _Access_extended_state_7;
        public string Access_extended_state_7 { get => _Access_extended_state_7; set => _Access_extended_state_7 = value; }
        /// <summary>
        /// Signature is the final value in the line and is followed only by the closing
        /// StringTable.Tq(). Nothing in this class computes it from the other fields; it is written
        /// exactly as assigned.
        /// </summary>
        private string _Signature;
        public string Signature { get => _Signature; set => _Signature = value; }



        /// <summary>
        /// Builds one delimited line: StringTable.sZ(), then Group_name, then each access flag
        /// preceded by its separator, in a fixed order.
        /// </summary>
        public override string ToString()
        {
            // The two branches differ in exactly one separator: after
            // Access_memory_information_state this branch uses StringTable.Th() while the other
            // uses StringTable.TS(). Every other separator and field position is identical, so
            // keep both branches in step when adding or reordering fields.
            if(this.Group_name == StringTable.Ei())
                return StringTable.sZ() + this.Group_name + StringTable.TF() + this.Access_debug_mode_state + StringTable.Tf() + this.Access_configuration_state + StringTable.TG() + this.Access_maintenance_state + StringTable.Tg() + this.Access_daily_execution_state + StringTable.TH() + this.Access_memory_information_state + StringTable.Th() + this.Access_group_edit_state + StringTable.TI() + this.Access_account_status_management + StringTable.Ti() + this.Access_security_log_audit_state + StringTable.TJ() + this.Access_site_management + StringTable.TR() + this.Access_data_project_management + StringTable.TM() + this.Access_data_collection_state
                    + StringTable.Tm() + this.Access_sampling_code_management_state + StringTable.TN() + this.Access_island_number_management_state + StringTable.Tn() + this.Access_system_inspection_management_state + StringTable.Tr() + this.Access_device_inspection_management_state + StringTable.Eg() + this.Access_calibration_instrument_management_state + StringTable.Eg() + this.Access_regulatory_reporting_management_state + StringTable.Eg() + this.Access_device_information_management_state
                    + StringTable.Eg() + this.Access_calibration_log_state + StringTable.Eg() + this.Access_data_correction_state + StringTable.Eg() + this.Access_data_export_state + StringTable.Eg() + this.Access_deviation_audit_state
                    + StringTable.Eg() + this.Access_extended_state_1 + StringTable.Eg() + this.Access_extended_state_2 + StringTable.Eg() + this.Access_extended_state_3 + StringTable.Eg() + this.Access_extended_state_4 + StringTable.Eg() + this.Access_extended_state_5 + StringTable.Eg() + this.Access_extended_state_6 + StringTable.Eg() + this.Access_extended_state_7 + StringTable.Eg() + this.Signature + StringTable.Tq();
            else
                return StringTable.sZ() + this.Group_name + StringTable.TF() + this.Access_debug_mode_state + StringTable.Tf() + this.Access_configuration_state + StringTable.TG() + this.Access_maintenance_state + StringTable.Tg() + this.Access_daily_execution_state + StringTable.TH() + this.Access_memory_information_state + StringTable.TS() + this.Access_group_edit_state + StringTable.TI() + this.Access_account_status_management + StringTable.Ti() + this.Access_security_log_audit_state + StringTable.TJ() + this.Access_site_management + StringTable.TR() + this.Access_data_project_management + StringTable.TM() + this.Access_data_collection_state
                    + StringTable.Tm() + this.Access_sampling_code_management_state + StringTable.TN() + this.Access_island_number_management_state + StringTable.Tn() + this.Access_system_inspection_management_state + StringTable.Tr() + this.Access_device_inspection_management_state + StringTable.Eg() + this.Access_calibration_instrument_management_state + StringTable.Eg() + this.Access_regulatory_reporting_management_state + StringTable.Eg() + this.Access_device_information_management_state
                    + StringTable.Eg() + this.Access_calibration_log_state + StringTable.Eg() + this.Access_data_correction_state + StringTable.Eg() + this.Access_data_export_state + StringTable.Eg() + this.Access_deviation_audit_state
                    + StringTable.Eg() + this.Access_extended_state_1 + StringTable.Eg() + this.Access_extended_state_2 + StringTable.Eg() + this.Access_extended_state_3 + StringTable.Eg() + this.Access_extended_state_4 + StringTable.Eg() + this.Access_extended_state_5 + StringTable.Eg() + this.Access_extended_state_6 + StringTable.Eg() + this.Access_extended_state_7 + StringTable.Eg() + this.Signature + StringTable.Tq();
        }



    }

    /// <summary>
    /// User account record holding profile fields, password hash and IV, lock and change-password
    /// settings, and status. Group_num is kept but never written by ToString.
    /// </summary>
    public class Shipment
    {
        /// <summary>
        /// User_number is a string here. It is written first after sZ(), and ToString compares it
        /// with StringTable.Ei() by ordinal string equality. That comparison decides whether Th()
        /// or TS() follows Priority.
        /// </summary>
        private string _User_number;
        public string User_number { get => _User_number; set => _User_number = value; }
        /// <summary>
        /// Group_num is an int and defaults to 0 on a new Shipment. Nothing in this class reads or
        /// sets it.
        /// </summary>
        private int _Group_num;
        public int Group_num { get => _Group_num; set => _Group_num = value; }
        private string _User_ID;
        public string User_ID { get => _User_ID; set => _User_ID = value; }
        private string _User_name;
        public string User_name { get => _User_name; set => _User_name = value; }
        private string _Company_name;
        public string Company_name { get => _Company_name; set => _Company_name = value; }
        private string _Department_name;
        public string Department_name { get => _Department_name; set => _Department_name = value; }
        private string _Remark;
        public string Remark { get => _Remark; set => _Remark = value; }
        private string _Mail;
        public string Mail { get => _Mail; set => _Mail = value; }
        /// <summary>
        /// The modification period, last-modified time, must-change flag and lock period are all
        /// stored as strings. This class does no date or number parsing on them. Each is written
        /// exactly as set, and a null one leaves its two neighbouring separators adjacent.
        /// </summary>
        private string _User_modification_period_day;
        public string User_modification_period_day { get => _User_modification_period_day; set => _User_modification_period_day = value; }
        private string _User_last_modified_time;
        public string User_last_modified_time { get => _User_last_modified_time; set => _User_last_modified_time = value; }
        private string _Users_must_change_their_password_next_time;
        public string Users_must_change_their_password_next_time { get => _Users_must_change_their_password_next_time; set => _Users_must_change_their_password_next_time = value; }
        private string _People_often_fail_to_log_in_the_lock_time_period;
        public string People_often_fail_to_log_in_the_lock_time_period { get => _People_often_fail_to_log_in_the_lock_time_period; set => _People_often_fail_to_log_in_the_lock_time_period = value; }
        private string _Personnel_remark_information;
        public string Personnel_remark_information { get => _Personnel_remark_information; set => _Personnel_remark_information = value; }
        /// <summary>
        /// The hash and the IV are not adjacent in the line. User_password_IV follows
        /// User_modification_period_day after Ts(), and User_password_Hash comes much later, after
        /// Personnel_remark_information and Tn(). Moving either field changes the position of
        /// everything between them.
        /// </summary>
        private string _User_password_Hash;
        public string User_password_Hash { get => _User_password_Hash; set => _User_password_Hash = value; }
        private string _User_password_IV;
        public string User_password_IV { get => _User_password_IV; set => _User_password_IV = value; }
        /// <summary>
        /// User_picture and User_status are written after the hash, preceded by TK() and TT()
        /// respectively. No encoding or length limit is applied here, so the picture string enters
        /// the line unchanged.
        /// </summary>
        private string _User_picture;
        public string User_picture { get => _User_picture; set => _User_picture = value; }
        private string _User_status;
        public string User_status { get => _User_status; set => _User_status = value; }
        /// <summary>
        /// User_attribute_1 follows Tk() and User_attribute_2 follows Tt(). User_attribute_2 ends
        /// the line with no trailing separator, unlike Contact, whose line closes with Tq().
        /// </summary>
        private string _User_attribute_1;
        public string User_attribute_1 { get => _User_attribute_1; set => _User_attribute_1 = value; }
        private string _User_attribute_2;
        public string User_attribute_2 { get => _User_attribute_2; set => _User_attribute_2 = value; }
        /// <summary>
        /// Priority is the sixth value written, and its trailing separator is the only piece that
        /// differs between the two ToString branches.
        /// </summary>
        private string _Priority;
        public string Priority { get => _Priority; set => _Priority = value; }
 

        /// <summary>
        /// Writes the account as one delimited line in a fixed field order that differs from the
        /// property declaration order; Priority, for example, comes right after Department_name.
        /// </summary>
        public override string ToString()
        {
            // As in Contact, the branches differ only in the separator after Priority: Th() when
            // User_number equals StringTable.Ei(), TS() otherwise. Any change to field order must
            // be made in both branches or the two line shapes drift apart.
            if (this.User_number == StringTable.Ei())
                return StringTable.sZ() + this.User_number + StringTable.TF() + this.User_ID + StringTable.Tf() + this.User_name + StringTable.TG() + this.Company_name + StringTable.Tg() + this.Department_name + StringTable.TH() + this.Priority + StringTable.Th() +
                    this.Remark + StringTable.TI() + this.Mail + StringTable.Ti() + this.User_modification_period_day + StringTable.Ts() + this.User_password_IV + StringTable.TR() + this.User_last_modified_time
                    + StringTable.TM() + this.Users_must_change_their_password_next_time + StringTable.Tm() + this.People_often_fail_to_log_in_the_lock_time_period + StringTable.TN() + this.Personnel_remark_information + StringTable.Tn() + this.User_password_Hash
                    + StringTable.TK() + User_picture + StringTable.TT() + User_status + StringTable.Tk() + this.User_attribute_1 + StringTable.Tt() + this.User_attribute_2;
            else
                return StringTable.sZ() + this.User_number + StringTable.TF() + this.User_ID + StringTable.Tf() + this.User_name + StringTable.TG() + this.Company_name + StringTable.Tg() + this.Department_name + StringTable.TH() + this.Priority + StringTable.TS() +
                    this.Remark + StringTable.TI() + this.Mail + StringTable.Ti() + this.User_modification_period_day + StringTable.Ts() + this.User_password_IV + StringTable.TR() + this.User_last_modified_time
                    + StringTable.TM() + this.Users_must_change_their_password_next_time + StringTable.Tm() + this.People_often_fail_to_log_in_the_lock_time_period + StringTable.TN() + this.Personnel_remark_information + StringTable.Tn() + this.User_password_Hash
                    + StringTable.TK() + User_picture + StringTable.TT() + User_status + StringTable.Tk() + this.User_attribute_1 + StringTable.Tt() + this.User_attribute_2;
        }
    }

    /// <summary>
    /// Login log entry. Unlike Account, User_number is a string here.
    /// </summary>
    public partial class Note
    {
        /// <summary>
        /// GRUP_name is the first value after sZ(). Note and Account both store it, but their
        /// ToString overrides surround it with different separator calls.
        /// </summary>
        private string _GRUP_name;
        public string GRUP_name { get => _GRUP_name; set => _GRUP_name = value; }
        /// <summary>
        /// Unlike Account, this class writes User_number into its line, between TU() and Tu().
        /// </summary>
        private string _User_number;
        public string User_number { get => _User_number; set => _User_number = value; }
        private string _User_ID;
        public string User_ID { get => _User_ID; set => _User_ID = value; }
        private string _User_name;
        public string User_name { get => _User_name; set => _User_name = value; }
        /// <summary>
        /// Log_time is a plain string with no format enforced here. ToString writes it unchanged as
        /// the last value, with nothing after it.
        /// </summary>
        private string _Log_time;
        public string Log_time { get => _Log_time; set => _Log_time = value; }


        /// <summary>
        /// One branch only: group name, user number, ID, name and time, each after its own
        /// StringTable separator, with nothing after Log_time.
        /// </summary>
        public override string ToString()
        {
            // The line consists of sZ() plus four separators and five values. Because a null
            // property concatenates as empty, the number of separators stays the same whichever
            // values are set. A blank field therefore shows up as two separators side by side
            // rather than as a missing separator.
            return StringTable.sZ() + this.GRUP_name + StringTable.TU() + this.User_number + StringTable.Tu() + this.User_ID + StringTable.TA() + this.User_name + StringTable.TV() + this.Log_time;
        }

    }

    /// <summary>
    /// Activity log entry with status, info text and avatar. User_number is an int here.
    /// </summary>
    public partial class Account
    {
        private string _GRUP_name;
        public string GRUP_name { get => _GRUP_name; set => _GRUP_name = value; }
        /// <summary>
        /// User_number is an int here, so an unset value reads as 0. Since ToString skips it, two
        /// entries that differ only in User_number produce identical lines.
        /// </summary>
        private int _User_number;
        public int User_number { get => _User_number; set => _User_number = value; }
        private string _User_ID;
        public string User_ID { get => _User_ID; set => _User_ID = value; }
        private string _User_name;
        public string User_name { get => _User_name; set => _User_name = value; }
        /// <summary>
        /// Log_time, Log_status and Log_info are all strings written verbatim. Log_time follows
        /// Tw(), Log_status follows TX(), and Log_info follows Tx().
        /// </summary>
        private string _Log_time;
        public string Log_time { get => _Log_time; set => _Log_time = value; }
        private string _Log_status;
        public string Log_status { get => _Log_status; set => _Log_status = value; }
        private string _Log_info;
        public string Log_info { get => _Log_info; set => _Log_info = value; }
        /// <summary>
        /// Avatar is the final value, placed after TB(); no separator follows it.
        /// </summary>
        private string _Avatar;
        public string Avatar { get => _Avatar; set => _Avatar = value; }

        /// <summary>
        /// Starts with StringTable.Tv() rather than sZ() like the other records, and leaves
        /// User_number out of the line even though it is stored.
        /// </summary>
        public override string ToString()
        {
            // The order written is GRUP_name, User_ID, User_name, Log_time, Log_status, Log_info,
            // then Avatar, preceded in turn by Tv(), Td(), TW(), Tw(), TX(), Tx() and TB(). None
            // of these seven calls appears in Note's ToString, so the two log lines share no
            // separators even where they carry the same fields.
            return StringTable.Tv() + this.GRUP_name + StringTable.Td() + this.User_ID + StringTable.TW() + this.User_name + StringTable.Tw() + this.Log_time + StringTable.TX()
                    + this.Log_status + StringTable.Tx() + this.Log_info + StringTable.TB() + this.Avatar;
        }

    }

}
