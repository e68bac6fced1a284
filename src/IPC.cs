/*
 * Runs a background loop that serves one client at a time on a named pipe: it reads one whole
 * Unicode message as a command, writes a short reply, and raises OnCmdComing with the text on the
 * WPF application's dispatcher thread. Start launches the loop and can be called only once, since
 * a Thread cannot be restarted. The thread is a background thread, so it does not keep the process
 * alive. Each pass creates a fresh pipe instance and closes it in finally, whether the exchange
 * worked or threw.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Windows;

namespace PhotoViewer
{ 
    public class PipeCmdArgs:EventArgs
    {
        public string Cmd;
        public PipeCmdArgs(string Cmd)
        {
            this.Cmd = Cmd;
        }

    }

    class PipeServer
    {
        Thread pipeWorkingTrd;
        public event EventHandler<PipeCmdArgs> OnCmdComing;
        NamedPipeServerStream pipeServer;
        public PipeServer()
        {
            pipeWorkingTrd = new Thread(PipeWorking);
            pipeWorkingTrd.IsBackground = true;
        }

        public void Start()
        {
            pipeWorkingTrd.Start();
        }

        private void PipeWorking()
        {
            for (;;)
            {
                try
                {
                    // Up to two server instances may exist under this name; message mode lets
                    // IsMessageComplete mark where the client's write ends.
                    pipeServer = new NamedPipeServerStream("PhotoViewerCommunication", PipeDirection.InOut, 2, PipeTransmissionMode.Message);
                    pipeServer.WaitForConnection();

                    MemoryStream Msg = new MemoryStream();
                    byte[] Buf = new byte[4096];
                    // Reads until the whole message is in, however long it is.
                    do
                    {
                        Msg.Write(Buf, 0, pipeServer.Read(Buf, 0, Buf.Length));
                    } while (!pipeServer.IsMessageComplete);
                    Msg.Position = 0;
                    StreamReader sr = new StreamReader(Msg, Encoding.Unicode);
                    string Cmd = sr.ReadToEnd();
                    // Replies with two bytes, a UTF-16 space; the pipe is closed below.
                    pipeServer.Write(new byte[] { (byte)' ', 0 }, 0, 2);

                    sr.Close();
                    System.Windows.Application.Current.Dispatcher.Invoke(new MethodInvoker(() => {
                        if (OnCmdComing != null)
                        {
                            OnCmdComing(this, 
                                new PipeCmdArgs(Cmd));
                        }
                    }));

                }
                catch(Exception e)
                {
                    // Errors are only traced; the loop then goes on to open a new pipe.
                    Trace.WriteLine(e.Message);
                }
                finally
                {
                    pipeServer.Close();
                }

            }

        }
    }
}
