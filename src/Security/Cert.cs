/*
 * Loads the embedded PFX resource pilot_agent.Security.amg.pfx as raw bytes for the TLS code. The
 * method returns null when the resource is missing, or logs the error and returns null when
 * reading fails.
 */
using ApplicationLogger;
using System;
using System.IO;
using System.Reflection;

namespace pilot_agent.Security
{
    class Cert
    {
        internal static byte[] ReadCert_Amigo()
        {
            try
            {
                string resourceName = "amg.pfx";
                Assembly asm = Assembly.GetExecutingAssembly();
                // The full name must match the embedded resource exactly; if it does not, the
                // stream is null and so is the result.
                resourceName = "pilot_agent.Security." + resourceName;
                using (Stream stream = asm.GetManifestResourceStream(resourceName))
                {
                    if (stream == null) return null;

                    byte[] binaryData = new byte[stream.Length];
                    stream.Read(binaryData, 0, binaryData.Length);
                    Logger.WriteLog("Cert binary data read.", LogLevel.INFO);
                    return binaryData;
                }
            }
            catch (Exception objException)
            {
                Logger.WriteLog("Error while reading cert data." + objException.Message, LogLevel.ERROR);
                Logger.WriteException(objException);
            }
            return null;
        }
    }
}
