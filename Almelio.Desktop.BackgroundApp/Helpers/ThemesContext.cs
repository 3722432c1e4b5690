using System;
using System.Collections.Generic;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;

namespace Almelio.Desktop.BackgroundApp.Helpers {
	
	/// <summary>
	/// Process-wide holder for the theme list, reached only through Instance.
	/// </summary>
	class ThemesContext {
		/// <summary>
		/// Volatile so the unlocked first check in Instance never sees a partly constructed object.
		/// </summary>
		static volatile ThemesContext instance;
        static object syncRoot = new Object();

        ThemesContext() {
        }

        public static ThemesContext Instance
        {
            get
            {
                // If _instance does not exist, instantiate the singleton
                if (instance == null)
                {
                    // Lock thread for interaction
                    lock (syncRoot)
                    {
                        // If _instance does not exist, instantiate the singleton
                        if (instance == null)
                        {
                            instance = new ThemesContext();
                        }
                    }
                }

                // Return the _instance of the Singleton
                return instance;
            }
        }

        
        /// <summary>
        /// Null until a caller assigns it; the list has no locking of its own, so callers sharing
        /// it must coordinate.
        /// </summary>
        public List<Theme> ThemeDb { get; set; }

	}
}
