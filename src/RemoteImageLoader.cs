/*
 * Puts remote images into UI Image components, downloading each url once and sharing the resulting
 * sprite. LoadImage resolves the url, then tries the in-memory sprite cache, then a disk copy when
 * useCache is set; failing those it adds the Image to a per-url waiting list, and only the first
 * waiter starts a download on a hidden MonoBehaviour. When the download finishes, the coroutine
 * caches the sprite, fills the waiting Images, optionally writes the disk copy and clears the
 * url's waiting list.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class RemoteImageLoader
{   
    /// <summary>
    /// Keyed by the resolved url, so a relative path and its absolute form share one entry.
    /// </summary>
    private static Dictionary<string, Sprite> _Cache = new Dictionary<string, Sprite>();
    
    private static ImageLoadAssistant _ImageLoadAssistant;
    
    /// <summary>
    /// Images waiting on a download in progress; a url has a key here only while it is being
    /// fetched.
    /// </summary>
    private static Dictionary<string, List<Image>> _LoadList = new Dictionary<string, List<Image>>();
    
    /// <summary>
    /// Seconds a disk copy stays valid, measured from its last write: 60*60*24*7 = 604800, one
    /// week.
    /// </summary>
    public static int CacheTTL = 60*60*24*7;
    
    private static string _CachePath;
    private static bool _FirstRequest = true;
    
    public static void LoadImage( Image image, string path, bool useCache = false )
    {
        if( _FirstRequest ){
            _CachePath = Application.persistentDataPath + "/imageCache/";
            if( !Directory.Exists( _CachePath ) ){
                Directory.CreateDirectory( _CachePath );
            }
            _FirstRequest = false;
        }
    
        // Only http and https urls are used as given; any other path is appended to the API
        // endpoint with index.php removed, so img/a.png lands in the endpoint's folder.
        if( path.StartsWith( "http://" ) || path.StartsWith( "https://" ) ){
    
        }else{
            path = Config.ApiEndpoint.Replace( "index.php", "" ) + path;
        }
        
        if(( _Cache.ContainsKey(path) ))
        {
            image.sprite = _Cache[path];
        }
        else
        {
            // A fresh disk copy fills both the memory cache and the Image, so no download starts.
            if( useCache && LoadFromDisk( image, path ) ) return;
            // A request for a url already downloading just joins its waiting list.
            if(( _LoadList.ContainsKey(path) ))
            {
                _LoadList[path].Add( image );
            }
            else
            {
                _LoadList[path] = new List<Image>();
                _LoadList[path].Add( image );
            
                if( _ImageLoadAssistant == null ){
                    GameObject g = new GameObject();
                    _ImageLoadAssistant = g.AddComponent<ImageLoadAssistant>();
                }
                
                // The download keeps the useCache of the request that started it, so a later
                // waiter's choice does not affect whether the file is written.
                _ImageLoadAssistant.loadImage( path, useCache );
            }
        }
    }
    
    /// <summary>
    /// The cache file is named by Helpers.MD5 of the url; a copy older than CacheTTL counts as
    /// absent. The 10x10 size is a placeholder that LoadImage replaces with the image's own size.
    /// </summary>
    private static bool LoadFromDisk( Image image, string url ){
        string file = _CachePath + Helpers.MD5( url );
        if( File.Exists( file ) ){
            if( ( DateTime.Now - File.GetLastWriteTime( file ) ).TotalSeconds < CacheTTL ){
                byte[] bytes = File.ReadAllBytes( file );
                Texture2D texture = new Texture2D( 10, 10 );
                texture.LoadImage(bytes);
                Rect r = new Rect( 0f, 0f, texture.width, texture.height );
                _Cache[url] = Sprite.Create( texture, r, new Vector2(0f, 0f) );
                image.sprite = _Cache[url];
                return true;
            }
        }
        return false;
    }
    
    private class ImageLoadAssistant : MonoBehaviour
    {   
        public void loadImage( string url, bool useCache )
        {
            StartCoroutine( loadImageR( url, useCache ) );
        }
        
        public IEnumerator loadImageR( string url, bool useCache )
        {
            WWW www = new WWW( url );
            
            yield return www;
            
            // Each read of www.texture makes a new texture, so it is read once.
            Texture2D texture = www.error == null ? www.texture : null;
            if( texture != null )
            {
                Rect r = new Rect( 0f, 0f, texture.width, texture.height );
                RemoteImageLoader._Cache[url] = Sprite.Create( texture, r, new Vector2(0f, 0f) );
                
                // Destroyed Images compare equal to null in Unity and are skipped.
                foreach( Image image in RemoteImageLoader._LoadList[url] ){
                    if( image == null ) continue;
                    image.sprite = RemoteImageLoader._Cache[url];
                }
                if( useCache ){
                    string fileName = RemoteImageLoader._CachePath + Helpers.MD5( url );
                    
                    // Stored as PNG whatever format was downloaded.
                    byte[] cacheData = texture.EncodeToPNG();
                    File.WriteAllBytes( fileName, cacheData );
                }
            }
            // A failed download is dropped as well, so the next request for the url tries again.
            RemoteImageLoader._LoadList.Remove( url );
            www.Dispose();
            
            yield return null;
        }
    }
}
