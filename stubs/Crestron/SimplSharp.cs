/*
 * Stand-in for the control system SDK's Crestron.SimplSharp namespaces (SimplSharpString,
 * CrestronEnvironment, IPAddress, CType, UrlParser, Cryptography): only the members this project
 * calls, doing the plain .NET equivalent.
 */
using System;

namespace Crestron.SimplSharp
{
    /// <summary>String type the control program's module language passes in and out.</summary>
    public class SimplSharpString
    {
        private readonly string _value;

        public SimplSharpString(string value)
        {
            _value = value ?? "";
        }

        public static implicit operator SimplSharpString(string value)
        {
            return new SimplSharpString(value);
        }

        public static implicit operator string(SimplSharpString value)
        {
            return value == null ? null : value._value;
        }

        public override string ToString()
        {
            return _value;
        }
    }

    public static class CrestronEnvironment
    {
        public static void Sleep(int milliseconds)
        {
            System.Threading.Thread.Sleep(milliseconds);
        }
    }

    public class IPAddress
    {
        private readonly System.Net.IPAddress _address;

        public IPAddress(System.Net.IPAddress address)
        {
            _address = address;
        }

        public static IPAddress Parse(string address)
        {
            return new IPAddress(System.Net.IPAddress.Parse(address));
        }

        public override string ToString()
        {
            return _address.ToString();
        }
    }
}

namespace Crestron.SimplSharp.Reflection
{
    /// <summary>The SDK's wrapper of a runtime type.</summary>
    public class CType
    {
        public Type Type { get; private set; }

        public static implicit operator CType(Type type)
        {
            return new CType { Type = type };
        }
    }
}

namespace Crestron.SimplSharp.Net.Http
{
    /// <summary>The SDK's URL holder, named by the HTTP request wrapper.</summary>
    public class UrlParser
    {
    }
}

namespace Crestron.SimplSharp.Cryptography
{
    /// <summary>Only imported by the streamer library; nothing in it is called.</summary>
    public static class CryptographyNamespace
    {
    }
}
