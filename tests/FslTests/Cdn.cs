using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace FslTests
{
    /// <summary>
    /// The CDN stand-in (stubs/fslcdn/fslcdn.py) running on a free port for one test. Unless told
    /// otherwise this process reaches it as FslHost does with http_proxy set (Mono reads that
    /// variable once per process, so the default proxy is set instead); Dispose stops it and puts
    /// the default proxy back.
    /// </summary>
    public sealed class Cdn : IDisposable
    {
        readonly Process m_process;
        readonly IWebProxy m_previousProxy = WebRequest.DefaultWebProxy;
        public readonly int Port;

        public Cdn(string version = null, bool asDefaultProxy = true)
        {
            string script = Path.Combine(Sample.Dir, "../../stubs/fslcdn/fslcdn.py");
            ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + script + "\" --port 0" + (version == null ? "" : " --version " + version))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            m_process = Process.Start(start);
            m_process.ErrorDataReceived += (s, e) => { };
            m_process.BeginErrorReadLine();
            Task<string> ready = m_process.StandardOutput.ReadLineAsync();
            if (!ready.Wait(60000) || ready.Result == null || !ready.Result.StartsWith("fslcdn ready on 127.0.0.1:"))
            {
                Dispose();
                throw new Exception("fslcdn did not start");
            }
            Port = int.Parse(ready.Result.Split(':', ' ')[4]);
            if (asDefaultProxy)
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = m_previousProxy;
            if (!m_process.HasExited)
            {
                Process.Start("kill", "-TERM " + m_process.Id).WaitForExit();
                if (!m_process.WaitForExit(10000))
                    m_process.Kill();
            }
            m_process.Dispose();
        }
    }
}
