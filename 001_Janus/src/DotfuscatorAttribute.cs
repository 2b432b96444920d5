using System;
using System.Runtime.InteropServices;
using Crestron.SimplSharp;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Attributes.Programming;

[ComVisible(false)]
[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class DotfuscatorAttribute : Attribute
{
    string _info;
    int _timeout;

    public DotfuscatorAttribute(string info, int timeout)
    {
        _info = info;
        _timeout = timeout;
    }

    public string Info { get { return _info; } }
    public int Timeout { get { return _timeout; } }
}
