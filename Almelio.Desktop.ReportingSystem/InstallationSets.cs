/*
 * Defines groups of profile properties. InstallerSet, SettingsSet, SignUpLoginSet and
 * MovieCreateSet implement the empty ISet marker, while Add holds movie counters without
 * implementing it. Each constructor copies its arguments into same-named properties. InstallerSet
 * also fills country, user agent and language through HelpersForReporter and stamps the install
 * date itself. SignUpLoginSet extends SettingsSet and fixes platform to PC, so a sign-up or login
 * set always carries the four settings values too.
 */
using System;
using System.Collections.Generic;

namespace Almelio.Desktop.ReportingSystem
{
    // installer group
    public class InstallerSet : ISet
    {
        public string country_code { get; set; }
        public string pc_user_agent { get; set; }
        public string pc_language { get; set; }
        public string pc_install_date { get; set; }
        public string pc_app_first_version { get; set; }
        public string pc_app_version { get; set; }

        /// <summary>
        /// Only the two version strings come from the caller; the other four properties are
        /// computed at construction, so sets built on different days carry different dates.
        /// </summary>
        public InstallerSet(string pc_app_first_version, string pc_app_version)
        {
            country_code = HelpersForReporter.GetCountryCode();
            pc_user_agent = HelpersForReporter.GetApplicationUserAgent();
            pc_language = HelpersForReporter.GetPcLanguage();
            // DateTime.Now.Date is today at local midnight, and ToString without a format uses the
            // current culture. The text therefore includes a zero time, and its layout varies with
            // the machine's locale.
            pc_install_date = DateTime.Now.Date.ToString();
            this.pc_app_first_version = pc_app_first_version;
            this.pc_app_version = pc_app_version;
        }
    }

    // settings group
    public class SettingsSet : ISet
    {
        public string settings_pc_hq_upload { get; set; }
        public string settings_pc_auto_mode { get; set; }
        public string settings_pc_folder_list { get; set; }
        public string settings_pc_launch_on_startup { get; set; }

        public SettingsSet(string settings_pc_hq_upload, string settings_pc_auto_mode, string settings_pc_folder_list, string settings_pc_launch_on_startup)
        {
            this.settings_pc_hq_upload = settings_pc_hq_upload;
            this.settings_pc_auto_mode = settings_pc_auto_mode;
            this.settings_pc_folder_list = settings_pc_folder_list;
            this.settings_pc_launch_on_startup = settings_pc_launch_on_startup;
        }

    }

    // signup/login group extend settings group
    public class SignUpLoginSet : SettingsSet
    {
        public string platform { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string created { get; set; }

        /// <summary>
        /// Argument order differs from the base: name and email come first and created comes last.
        /// The four settings strings in between are forwarded to SettingsSet in the same order.
        /// </summary>
        public SignUpLoginSet(string name, string email, string settings_pc_hq_upload, string settings_pc_auto_mode, string settings_pc_folder_list, string settings_pc_launch_on_startup, string created)
            : base(settings_pc_hq_upload, settings_pc_auto_mode, settings_pc_folder_list, settings_pc_launch_on_startup)
        {
            this.name = name;
            this.email = email;
            this.platform = "PC";
            this.created = created;
        }
    }

    // movie create group
    public class MovieCreateSet : ISet
    {
        public bool is_creator { get; set; }
        public bool is_creator_auto {get; set;}
        public bool is_creator_manual {get; set;}
        public bool is_creator_semi_auto {get; set;}

        public MovieCreateSet(bool is_creator, bool is_creator_auto, bool is_creator_manual, bool is_creator_semi_auto)
        {
            this.is_creator = is_creator;
            this.is_creator_auto = is_creator_auto;
            this.is_creator_manual = is_creator_manual;
            this.is_creator_semi_auto = is_creator_semi_auto;
        }
    }

    // movie counters
    public class Add
    {
        public int movies_created { get; set; }
        public int movies_created_auto { get; set; }
        public int movies_created_manual { get; set; }
        public int movies_created_semi_auto { get; set; }

        public Add(int movies_created, int movies_created_auto, int movies_created_manual, int movies_created_semi_auto)
        {
            this.movies_created = movies_created;
            this.movies_created_auto = movies_created_auto;
            this.movies_created_manual = movies_created_manual;
            this.movies_created_semi_auto = movies_created_semi_auto;
        }
    }
}
