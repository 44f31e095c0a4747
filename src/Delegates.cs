/*
 * Callback signatures for parameterless, bool, string and raw HTTP-response results.
 */
using UnityEngine;

using System.Net;

namespace SelvoVik
{
    public delegate void BoolTypeCallback(bool value);
    public delegate void StringTypeCallback(string value);
    public delegate void VoidTypeCallback();
    internal delegate void SessionHttpResponseDelegate(HttpWebResponse response);
}
