/*
 * Contract for a string-based transport: SendString sends text, OnString registers a handler for
 * received text, and Start and Stop control the transport.
 */
using System;
using Newtonsoft.Json;
using VirtualPuck.Messages;
using NLog;


namespace VirtualPuck.Model
{    
    public interface IServerConnection
    {
        void SendString(string str);
        void OnString(Action<string> action);
        void Stop();
        void Start();
    }
}
