using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LocalDevice;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Local.Tests
{
    /// <summary>
    /// A server stand-in on 127.0.0.1 with a fresh data folder, and the phone stand-in (in this
    /// process) pointed at it. Each test gets its own; Dispose switches both off.
    /// </summary>
    public class Harness : IDisposable
    {
        public string Url;
        WebApplication Server0;

        public Harness()
        {
            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            int Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
            Listener.Stop();

            Url = "http://127.0.0.1:" + Port;
            Server0 = global::Server.Program.Start(Url, Folder());
        }

        public static string Folder()
        {
            string Folder0 = Path.Combine(Path.GetTempPath(), "local-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder0);
            return Folder0;
        }

        /// <summary>Starts the phone with its own data folder at the given position (none: no location).</summary>
        public string Start(string Data = null, string Latitude = "40.7128", string Longitude = "-74.0060")
        {
            Data ??= Folder();
            Environment.SetEnvironmentVariable("LOCAL_SERVER", Url);
            Environment.SetEnvironmentVariable("LOCAL_DATA", Data);
            Environment.SetEnvironmentVariable("LOCAL_LATITUDE", Latitude);
            Environment.SetEnvironmentVariable("LOCAL_LONGITUDE", Longitude);
            Phone.Start();
            return Data;
        }

        /// <summary>Runs a command on the phone of this process, the element found by its label.</summary>
        public static string Do(string Verb, string Label, string Rest = "")
        {
            return Phone.Do(Verb + " " + Screen.Num(Phone.Screen(), Label) + (Rest == "" ? "" : " " + Rest));
        }

        /// <summary>Signs a new user up through the sign-up page of this process's phone.</summary>
        public static void SignUp(string User0, string Password = "pw")
        {
            Do("tap", "Sign Up");
            Do("type", "(Username)", User0);
            Do("type", "(Password)", Password);
            Do("type", "(Email)", User0 + "@example.com");
            Do("tap", "Sign Up");
        }

        /// <summary>
        /// Gives Get's value once Done holds for it, or after 10 s: an answer the app awaits may
        /// reach it after the phone looked idle.
        /// </summary>
        public static T Until<T>(Func<T> Get, Func<T, bool> Done)
        {
            T Value = Get();
            for (int i = 0; i < 50 && !Done(Value); i++)
            {
                System.Threading.Thread.Sleep(200);
                Value = Get();
            }
            return Value;
        }

        /// <summary>Calls the server's web service as the app does (GET; Params "Name", "Value", ...), giving the reply's strings.</summary>
        public List<string> Call(string Method, params string[] Params) => Web.Get(Url, Method, Params);

        public void Dispose()
        {
            Phone.Stop();
            Server0.StopAsync().Wait();
            Server0.DisposeAsync().AsTask().Wait();
        }
    }
}
