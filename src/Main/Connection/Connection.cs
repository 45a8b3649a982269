/*
 * Declares connection kinds, event delegate types and the port and connection interfaces for the
 * first connection namespace. IPort covers opening, closing, sending text or bytes, buffer sizes
 * and byte counters. ISerialPort adds the serial settings and an output-buffer-empty event, and
 * the internal INetworkPort adds endpoint, linger and status events. IConnection is the
 * higher-level face that exposes receive and error events.
 */
using System;
using System.IO;

using Quabedor.Communication;

namespace Quabedor.Communication.Connection
{
	public enum ConnectionTypes{Network=1,Serial=2}

	public delegate void DataReceiveHandler(object sender, DataReceiveEventArgs e);
	public delegate void DataSendHandler(object sender, DataSendEventArgs e);
	public delegate void ErrorHandler(object sender, ErrorEventArgs e);

	public delegate void OnReceiveHandler(object sender, EventArgs e);
	public delegate void OnErrorHandler(object sender, EventArgs e);
	public delegate void OnReadyToSendHandler(object sender, EventArgs e);
	public delegate void OnPortOpenHandler(object sender, EventArgs e);
	public delegate void OnPortCloseHandler(object sender, EventArgs e);
	public delegate void OnConnectionsStatusHandler(object sender, EventArgs e);
	public delegate void OnOutputBufferEmptyHandler(object sender, EventArgs e);

	public delegate void PortOpenHandler(object sender, EventArgs e);
	public delegate void PortCloseHandler(object sender, EventArgs e);


	/// <summary>
	/// The receive notification carries only EventArgs; the received bytes are exposed separately
	/// through Received.
	/// </summary>
	public interface IPort
	{
		event OnReceiveHandler OnReceive;
		event OnPortOpenHandler OnPortOpen;
		event OnPortCloseHandler OnPortClose;
		void Open();
		void Close();
		void DoEvents();
		bool IsOpen();
		void Send(string dataToSend);
		void Send(byte[] dataToSend);
		void Abort();
		int BytesReceived{get;}
		int BytesSent{get;}
		byte[] Received{get;}
		int InBufferSize{get; set;}
		int OutBufferSize{get; set;}
	}

	public interface ISerialPort : ISerialCommParams, IPort
	{
		event OnOutputBufferEmptyHandler OnOutputBufferEmpty;
	}
	internal interface INetworkPort : IPort
	{
		event OnReadyToSendHandler OnReadyToSend;
		event OnErrorHandler OnError;
		event OnConnectionsStatusHandler OnConnectionStatus;
		string RemoteHost{get;set;}
		int RemotePort{get;set;}
		string LocalHost{get;set;}
		int LocalPort{get;set;}
		bool Linger{get;set;}
	}

	public interface IConnection
	{
		event EventHandler OnReceive;
		event EventHandler OnError;
		bool IsBusy();
		void Open();
		/// <summary>
		/// ConnectionTypes numbers Network as 1 and Serial as 2, the reverse of CommType.
		/// </summary>
		ConnectionTypes Type();
		void Close();
		bool IsOpen();
		byte[] Received{get;}
	
		void Send(byte[] dataToSend);
		void Send(string dataToSend);
	}
}
