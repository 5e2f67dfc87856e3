using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Shell
{
    /// <summary>
    /// Keeps one instance of the application per user. The first launch owns a named mutex and
    /// publishes a service on an IPC channel; a later launch finds the mutex taken, hands its
    /// command-line arguments to the first instance through that channel and exits.
    /// </summary>
    /// <typeparam name="TApplication">The application type that receives the arguments.</typeparam>
    public static class SingleInstance<TApplication>
        where TApplication : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Separates the application name from the channel suffix.
        /// </summary>
        private const string Delimiter = ":";

        /// <summary>
        /// Suffix of the IPC channel name.
        /// </summary>
        private const string ChannelNameSuffix = "SingleInstanceIPCChannel";

        /// <summary>
        /// Name under which the first instance publishes its service.
        /// </summary>
        private const string RemoteServiceName = "SingleInstanceApplicationService";

        /// <summary>
        /// URL scheme of the IPC channel.
        /// </summary>
        private const string IpcProtocol = "ipc://";

        /// <summary>
        /// Held by the first instance for as long as it runs.
        /// </summary>
        private static Mutex singleInstanceMutex;

        /// <summary>
        /// The first instance's server channel.
        /// </summary>
        private static IpcServerChannel channel;

        /// <summary>
        /// Returns true when this is the first instance. Otherwise the arguments of this launch
        /// are handed to the first instance, and the caller should exit.
        /// </summary>
        /// <param name="uniqueName">Name of the application, the same for every launch.</param>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // The user name keeps instances of different users apart.
            string applicationIdentifier = uniqueName + Environment.UserName;
            string channelName = String.Concat(applicationIdentifier, Delimiter, ChannelNameSuffix);

            bool firstInstance;
            singleInstanceMutex = new Mutex(true, applicationIdentifier, out firstInstance);
            if (firstInstance)
            {
                CreateRemoteService(channelName);
            }
            else
            {
                SignalFirstInstance(channelName, NativeMethods.CommandLineToArgvW(Environment.CommandLine));
            }

            return firstInstance;
        }

        /// <summary>
        /// Releases the mutex and the channel. Called by the first instance when it exits.
        /// </summary>
        public static void Cleanup()
        {
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }

            if (channel != null)
            {
                ChannelServices.UnregisterChannel(channel);
                channel = null;
            }
        }

        /// <summary>
        /// Publishes the service that later launches call.
        /// </summary>
        private static void CreateRemoteService(string channelName)
        {
            IDictionary props = new Hashtable();
            props["name"] = channelName;
            props["portName"] = channelName;
            props["exclusiveAddressUse"] = "false";

            channel = new IpcServerChannel(props, new BinaryServerFormatterSinkProvider());
            ChannelServices.RegisterChannel(channel, true);

            IPCRemoteService remoteService = new IPCRemoteService();
            RemotingServices.Marshal(remoteService, RemoteServiceName);
        }

        /// <summary>
        /// Hands the arguments of this launch to the first instance.
        /// </summary>
        private static void SignalFirstInstance(string channelName, IList<string> args)
        {
            IpcClientChannel secondInstanceChannel = new IpcClientChannel();
            ChannelServices.RegisterChannel(secondInstanceChannel, true);

            string remotingServiceUrl = IpcProtocol + channelName + "/" + RemoteServiceName;

            IPCRemoteService firstInstanceRemoteServiceReference = (IPCRemoteService)RemotingServices.Connect(typeof(IPCRemoteService), remotingServiceUrl);
            if (firstInstanceRemoteServiceReference != null)
            {
                firstInstanceRemoteServiceReference.InvokeFirstInstance(args);
            }
        }

        /// <summary>
        /// Runs on the first instance's UI thread and passes the arguments to the application.
        /// </summary>
        private static object ActivateFirstInstanceCallback(object arg)
        {
            IList<string> args = arg as IList<string>;
            if (Application.Current != null)
            {
                ((TApplication)Application.Current).SignalExternalCommandLineArgs(args);
            }
            return null;
        }

        /// <summary>
        /// The service the first instance publishes. Calls arrive on a channel thread, so the
        /// work is handed to the application's dispatcher.
        /// </summary>
        private class IPCRemoteService : MarshalByRefObject
        {
            /// <summary>
            /// Called by a later launch with its command-line arguments.
            /// </summary>
            public void InvokeFirstInstance(IList<string> args)
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal, new DispatcherOperationCallback(ActivateFirstInstanceCallback), args);
                }
            }

            /// <summary>
            /// The service lives as long as the first instance, not for a lease.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }
    }
}
