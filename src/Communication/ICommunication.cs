/*
 * Defines the contract for a text device port: send, read, connect, disconnect, reset and abort,
 * plus configuration calls that return an object exposing error and received-message events.
 */
using System;

namespace SelneRen.USP.Communication
{
    // windows communication events
    public delegate void g_eConnected();
    public delegate void g_eDisconnected();
    public delegate void g_eError(string sError);
    public delegate void g_eFromPort(string sMessage);

    // general communication interface
    public interface ICommunication: IDisposable
    {
        bool ToPort(string sMessage, long iPriority);
        string FromPort();
        bool Connect();
        bool Disconnect();
        bool Reset();
        bool Abort();
        IPortEvents SetConnectionParameters(string sXMLConnectionParameters);
        IPortEvents SetConnectionParameters(Int16 VendorID, Int16 ProductID, string SerialNumber);
	}

	/// <summary>
	/// Returned by SetConnectionParameters so callers can subscribe to error and received-text
	/// notifications.
	/// </summary>
	public interface IPortEvents
	{
        event g_eError m_eventError;
        event g_eFromPort m_eventFromPort;
	}
}
