/*
 * Treats any non-negative HRESULT as success: 0 and 1 pass, and any value with the sign bit set
 * fails.
 */
namespace Almelio.Desktop.Installer.BootstrapperApplication
{
    class Hresult
    {
        public static bool Succeeded(int status)
        {
            return status >= 0;
        }
    }
}
