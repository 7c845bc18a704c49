using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;

using Tornetec.Common.Tools.Properties;

namespace Tornetec.Common.Tools
{
    /// <summary>
    /// Exit codes indicate success or specify the type of error we had.
    /// </summary>
    [Flags]
    public enum ExitCodes
    {
        Success = 0, PathNotFound = 1, ErrorLoadTypeLib = 2, InvalidCommandLineArgument = 3
    }

    /// <summary>
    /// The member order must stay as it is, because the values 0, 1 and 2 are passed straight to
    /// LoadTypeLibEx as a 4-byte integer and must match the native REGKIND values.
    /// </summary>
    public enum RegKind
    {
        REGKIND_DEFAULT,
        REGKIND_REGISTER,
        REGKIND_NONE,
    }

    ///<summary>
    ///Win32 API wrapper.
    /// </summary>
    public static class Win32Api
    {
        /// <summary>
        /// Loads a type library.
        /// </summary>
        /// <param name="fullPath">The full path.</param>
        /// <returns>Requested ITypeLib instance.</returns>
        [DllImport("oleaut32.dll", PreserveSig = false)]
        public static extern void LoadTypeLibEx([MarshalAs(UnmanagedType.LPWStr)] string fullPath, [MarshalAs(UnmanagedType.I4)] RegKind regkind, out ITypeLib typeLib);

        /// <summary>
        /// Registers a type library.
        /// </summary>
        /// <param name="typeLib">The type library.</param>
        /// <param name="fullPath">The full path.</param>
        /// <param name="helpDir">The help dir.</param>
        [DllImport("oleaut32.dll", PreserveSig = false)]
        public static extern void RegisterTypeLib(ITypeLib typeLib, [MarshalAs(UnmanagedType.LPWStr)] string fullPath, [MarshalAs(UnmanagedType.LPWStr)] string helpDir);

        /// <summary>
        /// Registers a typelibrary for the user
        /// </summary>
        /// <param name="typeLib">The type library.</param>
        /// <param name="fullPath">The full path.</param>
        /// <param name="helpDir">The help dir.</param>
        [DllImport("oleaut32.dll", PreserveSig = false)]
        public static extern void RegisterTypeLibForUser(ITypeLib typeLib, [MarshalAs(UnmanagedType.LPWStr)] string fullPath, [MarshalAs(UnmanagedType.LPWStr)] string helpDir);

        /// <summary>
        /// Unregisters a type library.
        /// </summary>
        /// <param name="libId">The lib id.</param>
        /// <param name="majorVersion">Major type library version.</param>
        /// <param name="minorVersion">Minor type library version.</param>
        /// <param name="lcid">Lcid.</param>
        /// <param name="syskind">System kind.</param>
        [DllImport("oleaut32.dll", PreserveSig = false)]
        public static extern void UnRegisterTypeLib(ref Guid libId, short majorVersion, short minorVersion, int lcid, System.Runtime.InteropServices.ComTypes.SYSKIND syskind);

        /// <summary>
        /// Unregisters a typelibrary for the user.
        /// </summary>
        /// <param name="libId">The lib id.</param>
        /// <param name="majorVersion">Major type library version.</param>
        /// <param name="minorVersion">Minor type library version.</param>
        /// <param name="lcid">Lcid.</param>
        /// <param name="syskind">System kind.</param>
        [DllImport("oleaut32.dll", PreserveSig = false)]
        public static extern void UnRegisterTypeLibForUser(ref Guid libId, short majorVersion, short minorVersion, int lcid, System.Runtime.InteropServices.ComTypes.SYSKIND syskind);
    }

    /// <summary>
    /// Registers a type library.
    /// </summary>
    public class TypelibRegistrar
    {
        /// <summary>
        /// Initializes the Typelib Registrar
        /// </summary>
        public TypelibRegistrar()
        {
            // Defaults mean machine-wide registration, with output, unless switches change them.
            DoRegister = true;
            DoRegisterForUser = false;
            Quiet = false;
            ShowHelp = false;
        }

        /// <summary>
        /// Gets a value indicating whether the help should be shown.
        /// </summary>
        /// <value>
        /// <c>true</c> if show help; otherwise, <c>false</c>.
        /// </value>
        public bool ShowHelp { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the typelib should be registered for the user only.
        /// </summary>
        /// <value>
        /// <c>true</c> if the typelib should be registered for the user only; otherwise, <c>false</c>.
        /// </value>
        public bool DoRegisterForUser { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the library is registered or unregistered.
        /// </summary>
        /// <value>
        /// <c>true</c> if the library is registered; otherwise, <c>false</c>.
        /// </value>
        public bool DoRegister { get; private set; }

        /// <summary>
        /// Gets a value indicating whether to be quiet/no output.
        /// </summary>
        /// <value><c>true</c> if quiet; otherwise, <c>false</c>.</value>
        public bool Quiet { get; private set; }

        /// <summary>
        /// Gets the library.
        /// </summary>
        /// <value>
        /// The library.
        /// </value>
        public FileInfo LibraryInfo { get; private set; }

        /// <summary>
        /// Gets the library number.
        /// </summary>
        /// <value>The library number.</value>
        public int LibraryNumber { get; private set; }

        /// <summary>
        /// Gets the module path.
        /// </summary>
        /// <value>
        /// The module path.
        /// </value>
        private string ModulePath
        {
            // Needs LibraryInfo to be set; ParseCommandLine turns on help when no file was given,
            // so Run is only reached with a file.
            get
            {
                return LibraryInfo.FullName;
            }
        }

        /// <summary>
        /// Gets the library path.
        /// </summary>
        /// <value>The library path.</value>
        public string LibraryPath
        {
            // LoadTypeLibEx reads a trailing "\N" as the Nth type library resource in the module.
            // For example, "C:\x\a.dll" with number 2 becomes "C:\x\a.dll\2", and number 0 keeps
            // the bare path, which loads the default library.
            get
            {
                if (LibraryNumber == 0)
                    return ModulePath;
                else
                    return ModulePath + @"\" + LibraryNumber.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Runs this instance.
        /// </summary>
        /// <returns>Exit code indicating success or failure.</returns>
        public ExitCodes Run()
        {
            string message;
            // The -u switch decides between registering and unregistering. The -l switch only
            // chooses the user-scope variant of either action.
            ExitCodes status = (DoRegister) ? Register(out message) : Unregister(out message);

            // Failures always go to standard error, even when Quiet is set; Quiet silences only
            // the success message.
            if (status != ExitCodes.Success)
                Console.Error.WriteLine(message);
            else if (!Quiet)
                Console.WriteLine(message);

            return status;
        }

        /// <summary>Reads and interprets the arguments.</summary>
        /// <param name="args">The arguments.</param>
        public void ParseCommandLine(string[] args)
        {
            // A switch starts with "-", "--" or "/"; everything after that prefix is the switch
            // name. IgnoreCase has no effect on the names, because the switch below compares them
            // case-sensitively, so "-N" is rejected. An existing path that begins with "/" is also
            // taken as a switch.
            Regex parameterMatcher = new Regex(@"(^-{1,2}|^/)(?<param>.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            for (int i = 0, length = args.Length; i < length; i++)
            {
                string paramOrPath = args[i];

                Match arguments = parameterMatcher.Match(paramOrPath);
                if (arguments.Success)
                {
                    string value = arguments.Groups["param"].Captures[0].Value;
                    switch (value)
                    {
                        case "n":
                            // If "-n" is the last argument, it is ignored and LibraryNumber stays
                            // 0.
                            if (i + 1 >= length)
                                continue;

                            string number = args[i + 1];
                            // If the next argument is itself a switch, "-n" is ignored and that
                            // switch is handled on the next pass.
                            if (parameterMatcher.Match(number).Success)
                                continue;

                            int intValue;
                            if (!int.TryParse(number, out intValue))
                                throw new CommandLineException("Expected an integer value as parameter for -n");

                            LibraryNumber = intValue;
                            // This skips the number that was just consumed, so it is not read
                            // again as a path.
                            ++i;
                            continue;
                        case "u":
                            DoRegister = false;
                            continue;
                        case "l":
                            DoRegisterForUser = true;
                            continue;
                        case "q":
                            Quiet = true;
                            continue;
                        case "?":
                            ShowHelp = true;
                            continue;
                        case "h":
                            ShowHelp = true;
                            continue;
                        default:
                            // Any unknown switch, including an empty one such as a bare "-", stops
                            // parsing with an error.
                            throw new CommandLineException(String.Format("Invalid argument {0}", arguments.Groups["param"].Captures[0].Value));
                    }
                }
                else if (File.Exists(paramOrPath))
                    LibraryInfo = new FileInfo(paramOrPath);
                else
                    throw new CommandLineException(String.Format("Invalid filename '{0}'", paramOrPath));
            }

            // Without a file there is nothing to act on, so only the help text is shown.
            if (LibraryInfo == null)
                ShowHelp = true;
        }

        /// <summary>
        /// Registers a type library.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>Exit code indicating success or failure.</returns>
        private ExitCodes Register(out string result)
        {
            ExitCodes exitCode = ExitCodes.Success;

            if (LibraryInfo.Exists)
            {
                ITypeLib typelib = null;
                try
                {
                    // REGKIND_NONE loads the library without registering it, so registration
                    // happens only through the explicit call below. With PreserveSig false, a
                    // failing HRESULT from any of these imports is thrown as a COMException, which
                    // is caught below.
                    Win32Api.LoadTypeLibEx(LibraryPath, RegKind.REGKIND_NONE, out typelib);

                    if (DoRegisterForUser)
                    {
                        // The directory of the module path is passed as the help directory, so a
                        // number suffix on the library path still gives the module's folder.
                        Win32Api.RegisterTypeLibForUser(typelib, LibraryPath, Path.GetDirectoryName(ModulePath));
                        result = FormatSuccess("registering for user");
                    }
                    else
                    {
                        Win32Api.RegisterTypeLib(typelib, LibraryPath, Path.GetDirectoryName(ModulePath));
                        result = FormatSuccess("registering");
                    }
                }
                catch (COMException e)
                {
                    // The HRESULT is included in the message so the exact COM failure can be
                    // identified. Other error paths show -1 in its place.
                    result = FormatError(e, "register", e.ErrorCode);
                    exitCode = ExitCodes.ErrorLoadTypeLib;
                }
                catch (TargetInvocationException e)
                {
                    result = FormatError(e, "register");
                    exitCode = ExitCodes.ErrorLoadTypeLib;
                }
                finally
                {
                    // Ensures that we don't have any dangling references to the library.
                    if (typelib != null)
                        Marshal.ReleaseComObject(typelib);
                }
            }
            else
            {
                // The file existed when the arguments were parsed, but it may have been removed
                // since then; this case gets its own exit code.
                result = FormatError(new FileNotFoundException("Could not find file", ModulePath), "register");
                exitCode = ExitCodes.PathNotFound;
            }

            return exitCode;
        }

        /// <summary>
        /// Unregisters a typelibrary
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        private ExitCodes Unregister(out string result)
        {
            ExitCodes exitCode = ExitCodes.Success;

            if (LibraryInfo.Exists)
            {
                ITypeLib typelib = null;
                try
                {
                    Win32Api.LoadTypeLibEx(LibraryPath, RegKind.REGKIND_NONE, out typelib);

                    // Access typelib attributes we need to unregister a typelib.
                    IntPtr typelibAttributePtr;
                    // The attribute block belongs to the type library. It is copied into a managed
                    // struct first and released immediately afterwards, so the pointer must not be
                    // used after ReleaseTLibAttr.
                    typelib.GetLibAttr(out typelibAttributePtr);
                    System.Runtime.InteropServices.ComTypes.TYPELIBATTR typelibAttribute = (System.Runtime.InteropServices.ComTypes.TYPELIBATTR)Marshal.PtrToStructure(typelibAttributePtr, typeof(System.Runtime.InteropServices.ComTypes.TYPELIBATTR));
                    // Release it
                    typelib.ReleaseTLibAttr(typelibAttributePtr);

                    if (DoRegisterForUser)
                    {
                        // Unregistering matches by GUID, version, LCID and system kind as read
                        // from the file, so the same file has to be present that was used when
                        // registering.
                        Win32Api.UnRegisterTypeLibForUser(ref typelibAttribute.guid, typelibAttribute.wMajorVerNum, typelibAttribute.wMinorVerNum, typelibAttribute.lcid, typelibAttribute.syskind);
                        result = FormatSuccess("unregistering for user");
                    }
                    else
                    {
                        Win32Api.UnRegisterTypeLib(ref typelibAttribute.guid, typelibAttribute.wMajorVerNum, typelibAttribute.wMinorVerNum, typelibAttribute.lcid, typelibAttribute.syskind);
                        result = FormatSuccess("unregistering");
                    }
                }
                catch (COMException e)
                {
                    result = FormatError(e, "unregister", e.ErrorCode);
                    exitCode = ExitCodes.ErrorLoadTypeLib;
                }
                catch (TargetInvocationException e)
                {
                    result = FormatError(e, "unregister");
                    exitCode = ExitCodes.ErrorLoadTypeLib;
                }
                finally
                {
                    // Ensures that we don't have any dangling references to the library.
                    if (typelib != null)
                        Marshal.ReleaseComObject(typelib);
                }
            }
            else
            {
                result = FormatError(new FileNotFoundException("Could not find file", ModulePath), "unregister");
                exitCode = ExitCodes.PathNotFound;
            }

            return exitCode;
        }

        /// <summary>
        /// Formats the error.
        /// </summary>
        /// <param name="ex">The exception</param>
        /// <param name="regType">Either register or unregister string</param>
        /// <returns>The formatted error string.</returns>
        private string FormatError(Exception ex, string regType, int errorCode = -1)
        {
            // LibraryNumber is printed even when it is 0, meaning the default library of the
            // module.
            return string.Format("Failed to {0} typelib number {1} of\n {2}\n    Reason {3} {4}" , regType, LibraryNumber, ModulePath, errorCode,  ex.Message);
        }

        /// <summary>
        /// Formats the success.
        /// </summary>
        /// <param name="regType">Either register or unregister string</param>
        /// <returns>The formatted success string.</returns>
        private string FormatSuccess(string regType)
        {
            return string.Format("Success {0} typelib number {1} of\n {2}\n", regType, LibraryNumber, ModulePath);
        }
    }

    class Program
    {
        /// <summary>
        /// Entry point for the typelib registrar.
        /// </summary>
        /// <param name="args">The args.</param>
        /// <returns>Exit code indicating success or failure.</returns>
        public static int Main(string[] args)
        {
            ExitCodes exitCode = ExitCodes.Success;

            // This is hooked up before parsing, so any exception other than CommandLineException,
            // from either parsing or running, is written to the log instead of being lost.
            AppDomain.CurrentDomain.UnhandledException += HandleUnknownException;

            try
            {
                TypelibRegistrar registrar = new TypelibRegistrar();
                registrar.ParseCommandLine(args);
                if (registrar.ShowHelp)
                {
                    ShowApplicationHelp();
                }
                else
                {
                    exitCode = registrar.Run();
                }
            }

            catch (CommandLineException e)
            {
                Console.WriteLine(e.Message);
                ShowApplicationHelp();
                exitCode = ExitCodes.InvalidCommandLineArgument;
            }
            return (int)exitCode;
        }

        /// <summary>
        /// Handles the unknown exception.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.UnhandledExceptionEventArgs"/> instance containing the event data.</param>
        private static void HandleUnknownException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = args.ExceptionObject as Exception;
            // The log file has a fixed name in the temp folder and is opened for appending, so
            // entries from repeated runs accumulate in it.
            string extraInformationFile = Path.Combine(Path.GetTempPath(), "oblatro.log");
            string errorMessage = String.Format("{0} Execution ended with error", DateTime.Now.ToString(CultureInfo.InvariantCulture));
            using (TextWriter messages = new StreamWriter(extraInformationFile, true, System.Text.Encoding.UTF8))
            {
                messages.WriteLine(errorMessage);
                // The loop walks the whole InnerException chain, because a
                // TargetInvocationException or a wrapped COM error carries its real cause further
                // down. If ExceptionObject is not an Exception, only the header line is written.
                while (e != null)
                {
                    messages.Write("Error message : ");
                    messages.WriteLine(e.Message);
                    messages.Write("Error source  : ");
                    messages.WriteLine(e.Source);
                    messages.Write("Stack trace   : ");
                    messages.WriteLine(e.StackTrace);
                    e = e.InnerException;
                }
                messages.WriteLine();
                messages.Close();
            }

            // The console gets only a short notice that points to the log; the details stay in the
            // file.
            Console.Error.WriteLine(errorMessage);
            Console.Error.WriteLine("See log file \"{0}\" for details", extraInformationFile);
        }

        /// <summary>
        /// Shows the application usage.
        /// </summary>
        private static void ShowApplicationHelp()
        {
            Console.WriteLine(Resources.Usage);
        }
    }
}
