/*
 * Console entry point that runs one DriverSwitcher command per process. A machine-wide named mutex
 * makes a second instance exit at once with -1. Run takes exactly one argument: /store and
 * /restore call the switcher once, while /interactive hands control to a loop that reads commands
 * from standard input through Reader and answers each with a line starting OK, ERROR or ABORT.
 * Exit codes are 0 for success, -1 for another running instance or a DriverSwitcherException, -2
 * for an unknown command or a read timeout, and -3 for other exceptions. Run's finally disposes
 * the switcher whatever the outcome.
 */
using System;
using System.Threading;
using NLog;

namespace AudioDriverSwitcher
{
    internal class Program
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// In milliseconds. Each interactive read waits at most this long, so a client must send
        /// some line, such as poke, within every 10-second window.
        /// </summary>
        const int CommandTimeout = 10000;

        private static int Main(string[] args)
        {
            int retval = 0;
            try
            {
                logger.Info("*** AUDIO DRVIER SWITCHER STARTING ***");

                // The Global\ prefix makes the mutex visible across user sessions. WaitOne(0) only
                // tests whether it is free, without blocking.
                using (var instanceMutex =
                    new Mutex(false, @"Global\Fenvalor Virtual PUCK AudioDriverSwitcher"))
                {
                    if (!instanceMutex.WaitOne(0, false))
                    {
                        logger.Info("Instance already running");
                        retval = -1;
                    }
                    else
                    {
                        GC.Collect();
                        retval = Run(args);
                    }
                }
            }
            finally
            {
                logger.Info("*** AUDIO DRVIER SWITCHER TERMINATED ***");
            }

            return retval;
        }

        private static int Run(string[] args)
        {
            DriverSwitcher switcher = null;
            try
            {
                switcher = new DriverSwitcher();

                // Lower-casing makes commands case-insensitive. GetCommand's ArgumentException for
                // a wrong argument count reaches the generic catch and gives -3. The switcher
                // already exists by this point, so the finally still disposes it.
                string command = GetCommand(args).ToLower();

                if (command.Equals(@"/interactive"))
                {
                    logger.Debug("Entering interactive mode with command timeout of {0} milliseconds", CommandTimeout);
                    return RunInteractiveMode(switcher);
                }
                if (command.Equals(@"/store"))
                {
                    logger.Debug("Storing default device...");
                    switcher.StoreDefault();
                    return 0;
                }
                if (command.Equals(@"/restore"))
                {
                    logger.Debug("Restoring default device with Installation Mode turned ON...");
                    // Installation mode also restores the communications default.
                    switcher.RestoreDefault(true);
                    return 0;
                }

                logger.Debug("Command [{0}] is invalid. Returning error code -2...", command);
                return -2;
            } catch (DriverSwitcherException ex) {
                logger.ErrorException("Caught DriverSwitcherException with message [{0}]", ex);
                return -1;
            } catch (Exception) {
                // Returns -3 without logging, including for a wrong argument count.
                return -3;
            } finally {
                ((IDisposable)switcher)?.Dispose();
                logger.Info("Exiting.");
            }
        }

        /// <summary>
        /// Each pass reads one line. Handled commands continue, and an unknown line gets an ERROR
        /// reply before the next read. Only exit leaves normally; every other exit path is an
        /// exception caught below.
        /// </summary>
        private static int RunInteractiveMode(DriverSwitcher switcher)
        {
            int retVal;
            try
            {
                while (true)
                {
                    // Throws TimeoutException when no line arrives within CommandTimeout.
                    string line = Reader.ReadLine(CommandTimeout);
                    try
                    {
                        // A null line, which happens when input is closed, makes ToLower throw.
                        // After logging, the exception is rethrown to the generic catch, which
                        // restores the user device and returns -3.
                        line = line.ToLower();
                    }
                    catch (NullReferenceException)
                    {
                        logger.Debug("Got command [NULL] (commonly happens whe input is closed, non-fatal)");
                        throw;
                    }
                    logger.Debug("Got command [{0}]", line);

                    if (line.Equals("exit"))
                    {
                        logger.Info("Received an exit command; shutting down...");
                        Console.WriteLine("OK Exiting");
                        retVal = 0;
                        break;
                    }
                    // Does nothing else, but the next ReadLine starts a new timeout window.
                    if (line.Equals("poke"))
                    {
                        continue;
                    }
                    // A DriverSwitcherException is reported and the loop keeps going; any other
                    // exception escapes to the outer handlers.
                    if (line.Equals("prepare-to-share"))
                    {
                        try
                        {
                            logger.Info("Now configuring devices for Virtual PUCK...");
                            switcher.SetDeviceForSharing();
                            Console.WriteLine(@"OK Set sharing device");
                            continue;
                        }
                        catch (DriverSwitcherException e)
                        {
                            logger.ErrorException("[prepare-to-share] Error", e);
                            Console.WriteLine("ERROR Exception [{0}] - [{1}]", e.GetType().Name, e.Message);
                            continue;
                        }
                    }
                    // Both names do the same thing: RestoreDefault without installation mode.
                    if (line.Equals("prepare-to-unshare") || line.Equals("restore-user-device"))
                    {
                        try
                        {
                            logger.Info("Now restoring user's audio device settings...");
                            switcher.RestoreDefault();
                            Console.WriteLine(@"OK Restored user device");
                            continue;
                        }
                        catch (DriverSwitcherException e)
                        {
                            logger.ErrorException(string.Format("[{0}] Error", line), e);
                            Console.WriteLine("ERROR Exception [{0}] - [{1}]", e.GetType().Name, e.Message);
                            continue;
                        }
                    }
                    //something else, so this is an error
                    Console.WriteLine("ERROR Invalid Usage Parameter: [{0}]", line);
                }
            }
            catch (TimeoutException)
            {
                // If RestoreDefault throws here, the exception leaves RunInteractiveMode and Run
                // maps it to its own exit code.
                logger.Error("Did not receive a command within the timeout window; now restoring default device and shutting down cleanly...");
                switcher.RestoreDefault();
                Console.WriteLine("ABORT Did not receive a signal from the client in {0} milliseconds. Switching devices and shutting down...", CommandTimeout);
                retVal = -2;
            }
            catch (DriverSwitcherException e)
            {
                logger.ErrorException("Fatal Error occurred in interactive mode, terminating.", e);
                Console.WriteLine("ERROR Fatal exception [{0}] - [{1}]", e.GetType().Name, e.Message);
                retVal = -1;
            }
            catch (Exception e)
            {
                logger.ErrorException("Caught exception in interactive mode", e);
                logger.Error("Now restoring default device and returning error code...");
                // The user's device is put back before the ABORT reply, as in the timeout case.
                switcher.RestoreDefault();
                Console.WriteLine("ABORT Exception in Audio Driver Switcher: {0} - {1}", e.GetType().Name, e.Message);
                retVal = -3;
            }

            return retVal;
        }

        private static string GetCommand(string[] args)
        {
            // Anything but exactly one argument is rejected; extra arguments are not ignored.
            if (args.Length != 1)
            {
                logger.Error("Throwing ArgumentError (Got less or more than 1 argument [{0}])", args);
                throw new ArgumentException("Requires exactly one argument");
            }

            string command = args[0];
            logger.Debug("Parsed command [{0}]", command);
            return command;
        }
    }
}
