/*
 * Queues analytics calls as HTTP GET requests to a Kontagent-style REST API and sends them from a
 * coroutine on the owning MonoBehaviour. StartSession picks the server and key and queues the
 * first 'apa' call, while the public tracking methods each queue one request. SetUserId hashes the
 * raw id and patches it into requests already waiting. The sender waits until a user id exists,
 * then starts a 29-second 'pgr' heartbeat and drains the queue one request at a time.
 */
using System;
using System.Text;
using System.Collections;
using System.Security.Cryptography;
using UnityEngine;
using com.fenbenix.td.utils.xml;
using System.Collections.Generic;

public class KontagentRESTImplementation : IKontagentImplementation
{
    private const bool _verbose = false;

    /// <summary>
    /// A mutable reference type, so PatchPendingRequests can rewrite values inside requests that
    /// are already queued.
    /// </summary>
    private class UrlPair
    {
        public string	Name;
        public string	Value;

        public		UrlPair( string name, string value )
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// Prefix holds the URL up to and including '?'; Data holds the query pairs in send order.
    /// </summary>
    private class Request
    {
        public string Prefix;
        public UrlPair[] Data;
    }

    #region Private members

    private string	_key;
    private bool	_debug;

    private string _userId;
    private string _serverUrl;

    private MonoBehaviour			_ownerBehaviour;

    private string _socialId;

    private List<Request>			_requestQueue = new List<Request>();

    #endregion

    #region Constructors

    public				KontagentRESTImplementation( MonoBehaviour ownerBehaviour )
    {
        _ownerBehaviour = ownerBehaviour;
        // The sender runs for the owner's lifetime and idles until SetUserId supplies an id.
        _ownerBehaviour.StartCoroutine( SendCoroutine() );
    }

    #endregion

    #region IKontagentImplementation implementation

    public void			EnableDebug()
    {
    }

    public void			DisableDebug()
    {
    }

    public void			StartSession( string key, bool debug )
    {
        // The prefix is fixed when a request is queued, so StartSession must come before other
        // tracking calls for them to carry this server and key.
        _serverUrl = debug ? "http://test-server.kontagent.com/api/v1/" : "http://api.geo.kontagent.net/api/v1/";
        _key = key;

        // This is queued with 's' still null if no id is set yet; SetUserId fills it in later.
        SendAPA();
    }

    public void			StopSession()
    {
    }

    public void			SendDeviceInformation( Dictionary<string,string> data )
    {
        string v_maj;
        string _data;

        // A non-null dictionary must contain both 'v_maj' and 'data', or the indexer throws
        // KeyNotFoundException.
        if(data != null)
        {
            v_maj = data[ "v_maj" ];
            _data = data[ "data" ];
        }
        else
        {
            v_maj = GlobalPreferences.Instance.GetValue("buildVersion", "1.1").ToString();
            _data = "{}";
        }

        AddRequest( "cpu",
                   new UrlPair( "s", _userId ), new UrlPair( "ts", GetTimestamp() ),
                   new UrlPair( "v_maj", v_maj ), new UrlPair( "data", ToBase64( _data ) ) );
    }
    public void			CustomEvent( string eventName, Dictionary<string,string> eventParams )
    {
        // eventParams must contain st1, st2, st3, v, l and data; any missing key throws.
        AddRequest( "evt",
                   new UrlPair( "s", _userId ), new UrlPair( "ts", GetTimestamp() ),
                   new UrlPair( "n", eventName ),
                   new UrlPair( "st1", eventParams[ "st1" ] ), new UrlPair( "st2", eventParams[ "st2" ] ), new UrlPair( "st3", eventParams[ "st3" ] ),
                   new UrlPair( "v", eventParams[ "v" ] ), new UrlPair( "l", eventParams[ "l" ] ),
                   new UrlPair( "data", ToBase64( eventParams[ "data" ] ) ) );
    }

    public void			RevenueTracking( int value, Dictionary<string,string> revenueData )
    {
        // revenueData is serialized to JSON, then Base64-encoded as UTF-8.
        AddRequest( "mtu",
                   new UrlPair( "s", _userId ), new UrlPair( "ts", GetTimestamp() ),
                   new UrlPair( "v", value.ToString() ),
                   new UrlPair( "data", ToBase64( EncodeDictionary( revenueData ) ) ) );
    }

    #endregion

    #region Private and protected methods

    private string		ConvertUserId( string id )
    {
        // Takes the first 8 bytes of the MD5 of the UTF-8 id and clears the eighth. Reversing them
        // on little-endian hosts makes byte 0 the most significant. The value is therefore a
        // multiple of 256: for example, 01 00 00 00 00 00 00 xx gives 72057594037927936.
        MD5 md5 = MD5.Create();
        byte[] hash = md5.ComputeHash( Encoding.UTF8.GetBytes( id ) );

        byte[] idBytes = ArrayUtils.SubArray<byte>( hash, 0, 8 );
        idBytes[ 7 ] = 0;

        if ( BitConverter.IsLittleEndian )
        {
            Array.Reverse( idBytes );
        }

        return BitConverter.ToUInt64( idBytes, 0 ).ToString();
    }

    public void			SetUserId( string id )
    {
        if ( _userId != null && id != _userId )
            Debug.LogWarning( "Kontagent REST : multiple user id's" );

        if ( id != _userId )
        {
            // The 'apa' request and others queued before any id existed get this value through the
            // patch.
            _userId = ConvertUserId( id );
            PatchPendingRequests();
        }
    }

    private string		GetTimestamp()
    {
        // The timestamp is taken when the request is queued, not when it is sent.
        return DateTime.UtcNow.ToUnixTimeSeconds().ToString();
    }

    private void		SendAPA() // message as path
    {
        AddRequest( "apa", new UrlPair( "s", _userId ), new UrlPair( "ts", GetTimestamp() ) );
    }

    private string		EncodeDictionary( Dictionary<string,string> data )
    {
        return SerializeUtility.Obj2JsonStr( data );
    }

    private void		AddRequest( string prefix, params UrlPair[] data )
    {
        Request request = new Request();
        // An example is server URL + key + '/evt/?'; the pairs are appended at send time.
        request.Prefix = _serverUrl + _key + "/" + prefix + "/?";
        request.Data = data;

        _requestQueue.Add( request );
    }

    private void		PatchPendingRequests()
    {
        foreach ( Request request in _requestQueue )
        {
            foreach ( UrlPair pair in request.Data )
            {
                if ( pair.Name == "s" )
                {
                    pair.Value = _userId;
                }
            }
        }
    }

    private string ToBase64( string str )
    {
        return Convert.ToBase64String( Encoding.UTF8.GetBytes( str ) );
    }

    #endregion

    #region Coroutines

    private IEnumerator			SendPGR()
    {
        while ( true )
        {
            AddRequest( "pgr", new UrlPair( "s", _userId ), new UrlPair( "ts", GetTimestamp() ) );

            // One 'pgr' request is queued every 29 seconds for as long as the owner runs.
            yield return new WaitForSeconds( 29.0f );
        }
    }

    private IEnumerator SendCoroutine()
    {
        // Nothing is sent before SetUserId; requests accumulate in the queue meanwhile.
        while ( string.IsNullOrEmpty( _userId ) )
        {
            yield return new WaitForSeconds( 0.5f );
        }

        _ownerBehaviour.StartCoroutine( SendPGR() );

        while ( true )
        {
            while ( _requestQueue.Count == 0 )
            {
                yield return new WaitForSeconds( 0.5f );
            }

            // Requests go out first in, first out, with one in flight at a time. The request
            // leaves the queue before sending, so a later SetUserId no longer patches it.
            Request request = _requestQueue[ 0 ];
            _requestQueue.RemoveAt( 0 );

            StringBuilder builder = new StringBuilder( request.Prefix );

            // Both name and value are URL-escaped and pairs are joined by '&': s=42 and ts=100
            // give prefix + 's=42&ts=100'.
            for ( int i = 0; i < request.Data.Length; i++ )
            {
                builder.Append( WWW.EscapeURL( request.Data[ i ].Name ) );
                builder.Append( "=" );
                builder.Append( WWW.EscapeURL( request.Data[ i ].Value ) );

                if ( i < request.Data.Length - 1 )
                {
                    builder.Append( "&" );
                }
            }

            string url = builder.ToString();

            using ( WWW www = new WWW( url ) )
            {
                yield return www;

                // A failed request is only logged, never requeued.
                if ( ! string.IsNullOrEmpty( www.error ) )
                {
                    UnityEngine.Debug.LogWarning( "Error sending Kontagent request (" + www.error + ") url = " + url );
                }
            }
        }
    }
    #endregion
}
