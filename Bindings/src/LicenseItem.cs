/*
 * Carries one license record as plain mutable data; each member is a public auto-property, and
 * nothing here checks, derives or links values.
 */
using System.Security.Cryptography;

using System;
using System.Reflection.Emit;


namespace Bindings {
    public class LicenseItem {
        public string Type {
            get;
            set;
        }
        public string DisplayType {
            get;
            set;
        }
        public double Duration {
            get;
            set;
        }
        public string DisplayTime {
            get;
            set;
        }
        /// <summary>
        /// Not computed from StartTime or ExpiredTime, so whoever sets the times must keep this
        /// flag in step.
        /// </summary>
        public bool Expired {
            get;
            set;
        }
        /// <summary>
        /// Unset DateTime members hold DateTime.MinValue rather than null, so absence cannot be
        /// tested with null.
        /// </summary>
        public DateTime StartTime {
            get;
            set;
        }
        public DateTime ExpiredTime {
            get;
            set;
        }
        public string ID {
            get;
            set;
        }
        public string ProductName {
            get;
            set;
        }
        public string ProductVersion {
            get;
            set;
        }
        public bool Success {
            get;
            set;
        }
    }
}
