/*
 * Declares a second set of the same connection contracts in their own namespace. Here ports raise
 * typed DataReceive and Error events instead of plain EventArgs notifications, and they report a
 * PortStates value. IConnection adds send, open and close events plus Abort, while IPort drops the
 * byte counters, Received and Abort.
 */
using System;
using System.IO;

using Quabedor.Communication;

namespace Quabedor.Communication.Connection2
{
	public enum ConnectionTypes{Network=1,Serial=2}

	public delegate void DataReceiveHandler(object sender, DataReceiveEventArgs e);
	public delegate void DataSendHandler(object sender, DataSendEventArgs e);
	public delegate void ErrorHandler(object sender, ErrorEventArgs e);

	public delegate void PortOpenHandler(object sender, EventArgs e);
	public delegate void PortCloseHandler(object sender, EventArgs e);

	public delegate void OnReadyToSendHandler(object sender, EventArgs e);
	public delegate void OnErrorHandler(object sender, EventArgs e);
	public delegate void OnConnectionsStatusHandler(object sender, EventArgs e);
	public delegate void OnOutputBufferEmptyHandler(object sender, EventArgs e);


	public interface IPort
	{
		event DataReceiveHandler DataReceive;
		event ErrorHandler Error;
		event PortOpenHandler PortOpen;
		event PortCloseHandler PortClose;
		event EventHandler ReadyToSend;

		void Open();
		void Close();
		void DoEvents();
		bool IsOpen();
		void Send(string dataToSend);
		void Send(byte[] dataToSend);

		bool IsBusy();

		/// <summary>
		/// PortStates lists Open, Closed, Closing and Opening, so callers can tell a port in
		/// transition from a settled one.
		/// </summary>
		PortStates PortState{get;}

		int InBufferSize{get; set;}
		int OutBufferSize{get; set;}
	}

	/// <summary>
	/// Declares no members of its own and only combines the serial settings with IPort.
	/// </summary>
	public interface ISerialPort : ISerialCommParams, IPort
	{
	}

	internal interface INetworkPort : IPort
	{
		string RemoteHost{get;set;}
		int RemotePort{get;set;}
		string LocalHost{get;set;}
		int LocalPort{get;set;}
		bool Linger{get;set;}
	}

	public interface IConnection
	{
		event DataReceiveHandler DataReceive;
		event DataSendHandler DataSent;
		event ErrorHandler Error;
		event PortOpenHandler PortOpen;
		event PortCloseHandler PortClose;

		bool IsBusy();


		void Open();
		void Close();
		void Abort();

		ConnectionTypes Type();

		bool IsOpen();
		PortStates PortState{get;}
	
		void Send(byte[] dataToSend);
		void Send(string dataToSend);
	}
}
