using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Local.Tests
{
    /// <summary>
    /// Another user's phone: the device stand-in as a child process on the same server, driven
    /// through its standard input as a user types.
    /// </summary>
    public class OtherPhone : IDisposable
    {
        Process Process0;
        public string Text;

        public string Data;

        public OtherPhone(string Url, string Latitude = "40.7128", string Longitude = "-74.0060", string Data = null)
        {
            this.Data = Data ?? Harness.Folder();
            ProcessStartInfo Info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Device.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            Info.Environment["LOCAL_SERVER"] = Url;
            Info.Environment["LOCAL_DATA"] = this.Data;
            Info.Environment["LOCAL_LATITUDE"] = Latitude;
            Info.Environment["LOCAL_LONGITUDE"] = Longitude;
            Process0 = Process.Start(Info);
            Read();
        }

        /// <summary>Types one command and gives back what the phone printed for it.</summary>
        public string Do(string Command)
        {
            Process0.StandardInput.WriteLine(Command);
            return Read();
        }

        /// <summary>Taps (or types into, picks...) the first element whose line holds Label.</summary>
        public string Do(string Verb, string Label, string Rest = "")
        {
            return Do(Verb + " " + Screen.Num(Text, Label) + (Rest == "" ? "" : " " + Rest));
        }

        /// <summary>Signs a new user up, then starts the phone again so it logs in by itself.</summary>
        public static OtherPhone SignedUp(string Url, string User0, string Latitude = "40.7128", string Longitude = "-74.0060")
        {
            using (OtherPhone Phone0 = new OtherPhone(Url, Latitude, Longitude))
            {
                Phone0.Do("tap", "Sign Up");
                Phone0.Do("type", "(Username)", User0);
                Phone0.Do("type", "(Password)", "pw");
                Phone0.Do("type", "(Email)", User0 + "@example.com");
                Phone0.Do("tap", "Sign Up");
                return new OtherPhone(Url, Latitude, Longitude, Phone0.Data);
            }
        }

        string Read()
        {
            StringBuilder Lines = new StringBuilder();
            string Line;
            while ((Line = Process0.StandardOutput.ReadLine()) != null && Line != ">")
                Lines.AppendLine(Line);
            Text = Lines.ToString();
            return Text;
        }

        public void Dispose()
        {
            try
            {
                Process0.StandardInput.WriteLine("quit");
                if (!Process0.WaitForExit(10000))
                    Process0.Kill();
            }
            catch { }
        }
    }

    public static class Screen
    {
        /// <summary>The number of the first screen line (after the last "==" header) holding Label.</summary>
        public static int Num(string Text, string Label)
        {
            int Start = Text.LastIndexOf("\n== ", StringComparison.Ordinal);
            foreach (string Line in Text.Substring(Start < 0 ? 0 : Start).Split('\n'))
            {
                Match M = Regex.Match(Line, @"^\s*(\d+) (.*)$");
                if (M.Success && M.Groups[2].Value.Contains(Label))
                    return int.Parse(M.Groups[1].Value);
            }
            throw new InvalidOperationException("No \"" + Label + "\" on the screen:\n" + Text);
        }
    }
}
