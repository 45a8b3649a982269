using System;
using System.Text;
using System.Threading;
using Quabedor.Communication.Connection2;

// Usage: Example.exe HOST PORT TEXT — sends TEXT to the device and prints its answer.
class Program
{
	static void Main(string[] args)
	{
		ManualResetEvent answered = new ManualResetEvent(false);
		IConnection connection = ConnectionManager.CreateConnection(args[0], short.Parse(args[1]));
		connection.DataReceive += delegate(object sender, DataReceiveEventArgs e) { Console.Write(Encoding.ASCII.GetString(e.Data)); answered.Set(); };
		connection.Open();
		connection.Send(args[2]);
		answered.WaitOne(5000);
		Thread.Sleep(200);
		connection.Close();
	}
}
