/*
 * Routes log lines through a local named pipe to a single writer loop. DoWork is the server: it
 * accepts one connection at a time, reads one message, and appends it with a timestamp to a
 * temp-folder log file named after the time DoWork started, filtered by the LogLevel setting.
 * LogMessage, LogWarning and LogError put a one-character type code in front of the text and send
 * it as UTF-16 over a new client connection for each call, giving up if no server answers within a
 * second. Stop sends a single zero byte, which ends the DoWork loop, and an empty log file is then
 * deleted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Text;

namespace WellaRen
{
    class Logger
    {
        public enum MessageType
        {
            Message,
            Warning,
            Error
        }

        public static void DoWork()
        {
            DateTime dt = DateTime.Now;
            // Time parts are not zero-padded, so minute 9 appears as "9", not "09", in the file
            // name.
            string filePath = Path.GetTempPath() + @"\JalteTor-" +  dt.Year + "-" + dt.Month + "-" + dt.Day + "-" + dt.Hour + "-" + dt.Minute + "-" + dt.Second + ".log";

            try
            {
                while (true)
                {
                    // A new server instance for each message: each pass waits for one client,
                    // reads once and closes the pipe before the next instance is created.
                    NamedPipeServerStream namedPipeServer = new NamedPipeServerStream("JalteTorLogServer", PipeDirection.In);
                    namedPipeServer.WaitForConnection();
                    byte[] input = new byte[1000];
                    // Only one read of at most 1000 bytes is made, so a message is cut to 500
                    // UTF-16 characters, type code included.
                    int len = namedPipeServer.Read(input, 0, 1000);
                    
                    using (StreamWriter writer = new StreamWriter(filePath, true))
                    {
                        // Checked after the writer has opened the file, so a stop request arriving
                        // before any message leaves an empty file behind.
                        byte first = input[0];

                        // A zero first byte is the stop signal from Stop; in UTF-16 little-endian,
                        // the type codes 'M', 'W', 'E' and '?' all start with a nonzero byte, so
                        // ordinary messages never match.
                        if (first == 0)
                            break;

                        string stime = DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second + "." + DateTime.Now.Millisecond;
                        
                        string str = System.Text.Encoding.Unicode.GetString(input, 0, len);
                        // The type code decides filtering: messages are written only when LogLevel
                        // is "Verbose", and every other code is written unless LogLevel is "None".
                        Char type = str[0];
                        string setting = Properties.Settings.Default.LogLevel;
                        if (type == 'M')
                        {
                            if (setting == "Verbose")
                            {
                                writer.Write(type);
                                writer.Write("  ");
                                writer.Write(stime + "\t");
                                // Substring(1) drops the type code, which is already written at
                                // the start of the line, giving lines such as "E  13:5:7.42\t"
                                // followed by the text.
                                writer.WriteLine(str.Substring(1));
                            }
                        } 
                        else if (setting != "None")
                        {
                            writer.Write(type);
                            writer.Write("  ");
                            writer.Write(stime + "\t");
                            writer.WriteLine(str.Substring(1));
                        }
                        writer.Flush();
                    }
                    namedPipeServer.Close();
                }
            }
            catch (Exception ex)
            {
            }

            // Reached after a stop request or after any exception ends the loop; a log file that
            // was created but never written to is removed.
            FileInfo fileInfo = new FileInfo(filePath);
            if (fileInfo.Exists && fileInfo.Length == 0)
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// The caller-information parameters are filled in from the call site when omitted.
        /// </summary>
        public static void LogMessage(string text, [CallerFilePath] string filePath = "", [CallerMemberName] string function = "", [CallerLineNumber] int lineNumber = 0)
        {
            string msgTxt = Format(text, filePath, function, lineNumber);

            WriteToPipe(msgTxt, MessageType.Message);
        }

        public static void LogWarning(string text, [CallerFilePath] string filePath = "", [CallerMemberName] string function = "", [CallerLineNumber] int lineNumber = 0)
        {
            string msgTxt = Format(text, filePath, function, lineNumber);

            WriteToPipe(msgTxt, MessageType.Warning);
        }

        public static void LogError(string text, [CallerFilePath] string filePath = "", [CallerMemberName] string function = "", [CallerLineNumber] int lineNumber = 0)
        {
            string msgTxt = Format(text, filePath, function, lineNumber);

            WriteToPipe(msgTxt, MessageType.Error);
        }

        private static string Format(string text, string filePath, string function, int lineNumber)
        {
            // The body is the process name, a tab, the fixed IMPORTER tag, another tab, then the
            // text.
            string msgTxt = Process.GetCurrentProcess().ProcessName + "\tIMPORTER";
            msgTxt += "\t" + text;

            return msgTxt;
        }

        /// <summary>
        /// Opens a new client connection for each message and returns false if connecting (1000 ms
        /// timeout) or writing throws, so a failure here does not reach the caller.
        /// </summary>
        private static bool WriteToPipe(string text, MessageType type)
        {
            try
            {
                NamedPipeClientStream pipeClient = new NamedPipeClientStream(
                    ".",
                    "JalteTorLogServer",
                    PipeDirection.Out,
                    PipeOptions.None);

                pipeClient.Connect(1000);

                // This prefix is the character DoWork reads as str[0] to apply the log level.
                switch(type)
                {
                    case MessageType.Message:
                        text = "M" + text;
                        break;
                    case MessageType.Warning:
                        text = "W" + text;
                        break;
                    case MessageType.Error:
                        text = "E" + text;
                        break;
                    default:
                        text = "?" + text;
                        break;
                }

                UnicodeEncoding encoding = new UnicodeEncoding();
                byte[] msg = encoding.GetBytes(text);
                pipeClient.Write(msg, 0, msg.Length);
                pipeClient.Flush();
            }
            catch (System.Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Waits up to 10 seconds for the server; unlike WriteToPipe, a timeout or write failure
        /// here is passed on to the caller.
        /// </summary>
        public static void Stop()
        {
            using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(
                    ".",
                    "JalteTorLogServer",
                    PipeDirection.Out,
                    PipeOptions.None
                    ))
            {
                byte[] msg = new byte[1];
                msg[0] = 0;

                pipeClient.Connect(10000);
                pipeClient.Write(msg, 0, msg.Length);
                pipeClient.Flush();
            }
        }
    }
}
