using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Management;
using Tvsu.Service.Common.Util;
using Tvsu.Service.Client.CommandExecutor;
using Tvsu.Service.Common.NamedPipes;
using Tvsu.Service.Common.InterProcessComm;
using Microsoft.Win32;
using Lenovo.CertificateValidation;
using System.Linq;

namespace Tvsu.Service.Client
{
    public class CommandLauncher
    {
        const string subKey = "SOFTWARE\\Microsoft\\.NETFramework";
        const string TVSU_SERVICE_FILE = "SUService.exe";
        const string INSTALL_UTIL_FILE2_0 = "v2.0.50727\\installUtil.exe";
        const string INSTALL_UTIL_FILE4_0 = "v4.0.30319\\installUtil.exe";
        const string KEY_NAME = "InstallRoot";
        const string INSTALL = "/i";
        const string UNINSTALL = "/u";
        const string EXECUTE = "/execute";
        const string SERVICENAME = "suservice";
        const string STOP = "stop";
        const string DELETE = "delete";
        const string SERVICE_CONTROL_TOOL = "sc.exe";
        const int lengthOfSecurityCode = 40;
        static string installUtil = null;
        static Mutex commandLauncherMutex = null;
        /// <summary>
        /// Entries must be lowercase, because the caller's file name is lowercased before the
        /// lookup.
        /// </summary>
        private static List<string> listValidAppsInvoker = new List<string> { "tvsukernel.exe", "susetsched.exe", "tvsu.exe" };

        private CommandLauncher()
        {
        }

        /// <summary>
        /// Exceptions escaping the launcher are swallowed here, so they also surface as exit code
        /// 0.
        /// </summary>
        public static int Main(string[] args)
        {
            int intUSMReturnValue = 0;
            try
            {
                intUSMReturnValue = TvsuCommandLauncherMain(args);
            }
            catch (Exception)
            {
            }
            return intUSMReturnValue;
        }

        /// <summary>
        /// Return codes: -1 for no arguments, -2 when installUtil is missing or the service could
        /// not be stopped, int.MinValue for other failures, otherwise the tool's or service's own
        /// code.
        /// </summary>
        public static int TvsuCommandLauncherMain(string[] args)
        {
            try
            {
                // Registered before any argument is checked, so an unhandled exception on any
                // thread ends the process with exit code 0.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionTrapper);
                if (args.Length == 0)
                {
                    return -1;
                }
                else
                {
                    if (args[0].Equals(INSTALL))
                    {
                        installUtil = SearchForDotNetFramework();
                        if (FileExists(installUtil))
                        {
                            return InstallService(installUtil, TVSU_SERVICE_FILE);
                        }
                        else
                        {
                            return -2;
                        }
                    }
                    else if (args[0].Equals(UNINSTALL))
                    {
                        // When IsWindowsVista is true, the service is stopped and deleted through
                        // sc.exe instead of installUtil /u.
                        if (!Tvsu.Service.Common.Util.Environment.IsWindowsVista)
                        {
                            installUtil = SearchForDotNetFramework();
                            if (FileExists(installUtil))
                            {
                                // SUService.exe carries no directory, so it is resolved against
                                // the current working directory.
                                return InstallService(installUtil, "/u " + TVSU_SERVICE_FILE);
                            }
                            else
                            {
                                return -2;
                            }
                        }
                        else
                        {
                            try
                            {
                                // InstallService yields int.MinValue only when sc.exe could not be
                                // run or waited on, so a nonzero exit code from "stop" still
                                // proceeds to "delete".
                                if (InstallService(SERVICE_CONTROL_TOOL, STOP + " " + SERVICENAME) != int.MinValue)
                                {
                                    return InstallService(SERVICE_CONTROL_TOOL, DELETE + " " + SERVICENAME);
                                }
                                else
                                {
                                    ServiceLogger.Instance.Severe("Error when uninstallation: Can not stop the service.");
                                    return -2;
                                }
                            }
                            catch (Exception e)
                            {
                                ServiceLogger.Instance.Severe("Error in uninstallation", e);
                                return int.MinValue;
                            }
                        }
                    }
                    // Any first argument other than /i or /u is forwarded verbatim to the service;
                    // further arguments are ignored.
                    return ExecuteCommandLine(args[0]);
                }
            }
            catch (Exception e)
            {
                ServiceLogger.Instance.Severe("Error launching command", e);
            }
            return int.MinValue;
        }

        private static void UnhandledExceptionTrapper(Object sender, UnhandledExceptionEventArgs e)
        {
           System.Environment.Exit(0);
        }

        private static bool FileExists(string file)
        {
            return File.Exists(file);
        }

        private static string SearchForDotNetFramework()
        {
            // InstallRoot plus a relative installUtil path; 2.0 is preferred over 4.0. If neither
            // exists, "" is returned and File.Exists("") is false, so callers return -2.
            installUtil = ReadRegKey(KEY_NAME)  + INSTALL_UTIL_FILE2_0;
            if (FileExists(installUtil))
            {
                return installUtil;
            }
            installUtil = ReadRegKey(KEY_NAME)  + INSTALL_UTIL_FILE4_0;
            if (FileExists(installUtil))
            {
                return installUtil;
            }
            return "";
        }

        private static int ExecuteCommandLine(string command)
        {
            int iExitCode = int.MinValue;
            DateTime startTime = DateTime.Now;
            ServiceLogger.Instance.Info("The current user is a limited user, the request will be handled by suservice -System context-");
            IInterProcessConnection pipeConnection = null;
            try
            {
                WaitForService();
                // Serializes launchers across processes through the named mutex; it is released in
                // the finally block even when the pipe exchange fails.
                CreateCommandlauncherMutex(command);
                pipeConnection = new ClientPipeConnection("SUPipeServer", ".");
                pipeConnection.Connect();
                pipeConnection.Write(command);
                // The reply must be an integer string; otherwise Parse throws, the error is logged
                // and int.MinValue is returned.
                iExitCode = Int32.Parse(pipeConnection.Read());
                pipeConnection.Close();
            }
            catch (Exception ex)
            {
                ServiceLogger.Instance.Severe("Error executing command(Limited user-after a call to suservice): ", ex);
            }
            finally
            {
                if (pipeConnection != null)
                {
                    pipeConnection.Dispose();
                }
                ReleaseCommandLauncherMutex();
            }

            // The duration includes waiting for the service and for the mutex, not only the pipe
            // exchange.
            ServiceLogger.Instance.Info("Command execution duration was: " + ((long)DateTime.Now.Subtract(startTime).TotalMilliseconds).ToString() + " Miliseconds");
            return iExitCode;
        }

        static void CreateCommandlauncherMutex(string cmd)
        {
            //Exclude uacsdk.exe from mutex
            if (cmd.IndexOf("uacsdk.exe") != -1)
            {
                Thread.Sleep(1000);
                return;
            }
            try
            {
                bool createdNew;
                // With initiallyOwned true, a newly created mutex is already owned; otherwise
                // WaitOne blocks until the other holder releases it.
                commandLauncherMutex = new Mutex(true, "TvsuCommandLauncher", out createdNew);
                if (!createdNew)
                {
                    commandLauncherMutex.WaitOne();//Wait the other TVSU execution finish
                }
            }
            catch (Exception mutexe)
            {
                ServiceLogger.Instance.Severe("CreateCommandlauncherMutex exception:" + mutexe.Message);
            }
        }

        static void ReleaseCommandLauncherMutex()
        {
            try
            {
                if (commandLauncherMutex != null)
                {
                    commandLauncherMutex.ReleaseMutex();
                    // Cleared so a second release call does nothing.
                    commandLauncherMutex = null;
                }
            }
            catch (Exception mutexe)
            {
                ServiceLogger.Instance.Severe("ReleaseCommandLauncherMutex exception:" + mutexe.Message);
            }
        }

        private static void WaitForService()
        {
            ServiceController controller = null;
            try
            {
                controller = new ServiceController("SUService", ".");
                // wait maximum of 5 minutes for service to be ready
                controller.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 5, 0));
            }
            catch (Exception)
            {
            }
            finally
            {
                if (controller != null)
                    controller.Close();
            }
        }

        private static string ReadRegKey(string KeyName)
        {
            string val = "";
            try
            {
                RegistryKey rk = Registry.LocalMachine;
                RegistryKey sk1 = rk.OpenSubKey(subKey);
                if (sk1 == null)
                {
                    return val;
                }
                else
                {
                    // A missing value makes GetValue return null, so ToString throws; the catch
                    // below leaves "" as the result.
                    val = sk1.GetValue(KeyName).ToString();
                    ServiceLogger.Instance.Info("Reading registry " + KeyName);
                }
            }
            catch (Exception ex)
            {
                ServiceLogger.Instance.Severe("Error reading registry key: " + KeyName, ex);
            }
            return val;
        }

        private static int InstallService(string cmd, string args)
        {
            // Stays int.MinValue only if the process could not be started or waited on.
            int iRC = int.MinValue;
            try
            {
                Process process = new Process();
                ProcessStartInfo start = new ProcessStartInfo(cmd, args);
                start.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo = start;
                process.Start();
                while (!process.HasExited)
                {
                    process.WaitForExit();
                }
                iRC = process.ExitCode;
                process.Close();
                ServiceLogger.Instance.Info("service install return code:" + iRC);
            }
            catch (Exception e)
            {
                ServiceLogger.Instance.Severe("Error installing service", e);
            }
            return iRC;
        }

        /// <summary>
        /// Reads this process's parent id through WMI; 0 is returned if no row or value is found,
        /// or on any error.
        /// </summary>
        private static int GetParentProcessID()
        {
            int iCurrentPID = Process.GetCurrentProcess().Id;
            int iParentProcessId = 0;

            try
            {
                ManagementObjectSearcher mos = new ManagementObjectSearcher("Select * from win32_process where handle=" + iCurrentPID);

                if (mos != null)
                {
                    ManagementObjectCollection moc = mos.Get();

                    if (moc != null)
                    {
                        foreach (ManagementObject mo in moc)
                        {
                            if (mo["ParentProcessId"] != null)
                            {
                                Int32.TryParse(mo["ParentProcessId"].ToString(), out iParentProcessId);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return iParentProcessId;
        }

        /// <summary>
        /// The file named by args[1] is looked up in the directory following "/directory", or
        /// relative to the working directory if that switch is absent.
        /// </summary>
        private static bool CheckValidityOfInvokee(string[] args)
        {
            string strDir = "";
            string strFilePath = "";

            for (int iIndex = 0; iIndex < args.Length; iIndex++)
            {
                if (args[iIndex].ToLower() == "/directory")
                {
                    strDir = args[iIndex + 1];
                    break;
                }
            }
            strFilePath = Path.Combine(strDir, args[1]);

            return (File.Exists(strFilePath) && CheckDigitalSignature(strFilePath));
        }

        private static bool CheckValidityOfInvoker()
        {
            try
            {
                // With a parent id of 0 the lookup or MainModule access can throw; the catch then
                // yields false.
                Process callerProcess = Process.GetProcessById(GetParentProcessID());

                if (callerProcess != null)
                {
                    String filePath = callerProcess.MainModule.FileName;
                    String fileName = Path.GetFileName(filePath);

                    //Check invoke and invokee is in valid list
                    if (!listValidAppsInvoker.Contains(fileName.ToLower()))
                    {
                        ServiceLogger.Instance.Severe("Invalid application try to launch TvsuCommandLauncher!:" + fileName);
                        return false;
                    }

                    //Check invoking file's digital signature
                    return CheckDigitalSignature(filePath);
                }
            }
            catch (Exception ae)
            {
                ServiceLogger.Instance.Severe("CheckValidity exception!" + ae.Message);
            }

            return false;
        }

        /// <summary>
        /// Only TrustStatus.Trusted passes; any other status or an exception returns false.
        /// </summary>
        private static bool CheckDigitalSignature(string img)
        {
            bool bRet = false;

            try
            {
                TrustStatus status = FileValidator.GetTrustStatus(img);
                if (status == TrustStatus.Trusted)
                    bRet = true;
                else
                    ClientLogger.Instance.Severe(img + " digital signature validation failed, trust status is [" + status.ToString() + "]");
            }
            catch (Exception ae)
            {
                ClientLogger.Instance.Severe("CheckValidity exception!" + ae.Message);
            }

            return bRet;
        }

    }
}
