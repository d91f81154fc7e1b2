using RoR2;
using RoR2.Networking;
using RoR2.UI;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace AC6Mod.Mech
{
    // Custom Paintjob: a colour wheel on each player's loadout screen lets that player pick a mech
    // colour, synced so everyone in the lobby sees it.
    //
    // The colour is sent to the host once when it is picked. The host stores it on the player's
    // NetworkUser (MechPaintSync), which passes it on to every client.
    public static class AC6MechPaint
    {
        /// <summary>
        /// Set elsewhere; while null, IsCustomSkin is always false and the skin index is never
        /// looked up.
        /// </summary>
        public static SkinDef customSkin;
        public static Sprite icon;

        /// <summary>Non-null while that player's wheel is open: the preview wins over the saved colour.</summary>
        public static Color? localPreview;

        /// <summary>
        /// Set once a prefab has been patched, so later calls to PatchPlayerPrefab return at once.
        /// </summary>
        private static bool   playerPrefabPatched;
        /// <summary>
        /// Compared by reference with the config value, so a new string object forces a re-parse
        /// even when its text is the same.
        /// </summary>
        private static string parsedHex;
        private static Color  parsedColor;

        public static Color DefaultColor = Color.grey;
        /// <summary>
        /// -1 means not yet found; it is looked up again on each call until the skin turns up in
        /// the catalog.
        /// </summary>
        private static int  customSkinIndex = -1;

        public static void Init( )
        {
            icon = CreateWheelSprite( 128 );

            // Before pool generation, so clients build their prefab around the colour-sync component.
            RoR2Application.onLoad += ( ) => PatchPlayerPrefab( NetworkManager.singleton ? NetworkManager.singleton.playerPrefab : null );
        }

        public static bool IsCustomSkin( uint skinIndex )
        {
            if ( customSkin == null ) return false;

            // Cached only once found: an early call before the catalog holds this body returns
            // false without caching a miss.
            if ( customSkinIndex < 0 )
            {
                // Index of the skin within this body's skin list.
                var body    = BodyCatalog.FindBodyIndex( MechSetup.BodyName );
                var skinsOf = body != BodyIndex.None ? SkinCatalog.GetBodySkinDefs( body ) : null;
                if ( skinsOf == null ) return false;

                customSkinIndex = Array.IndexOf( skinsOf, customSkin );
                if ( customSkinIndex < 0 ) return false;
            }

            // A skinIndex above int.MaxValue wraps negative on the cast and so can never match.
            return (int) skinIndex == customSkinIndex;
        }

        public static Color SavedColor
        {
            get
            {
                // Parse the hex config only when it changes, not every frame from Update.
                var hex = AC6MechConfig.customPaintColor?.Value;
                // The first call parses too, because parsedHex starts null; if the config entry is
                // missing, hex stays null and DefaultColor is used.
                if ( !ReferenceEquals( hex, parsedHex ) )
                {
                    parsedHex = hex;
                    // Accepts "FF8000" as well as "#FF8000"; empty or unparsable text falls back
                    // to DefaultColor.
                    parsedColor = !string.IsNullOrEmpty( hex )
                                  && ColorUtility.TryParseHtmlString( hex.StartsWith( "#" ) ? hex : "#" + hex, out var c )
                                      ? c
                                      : DefaultColor;
                }
                return parsedColor;
            }
        }

        public static Color ColorFor( NetworkUser user )
        {
            // The local player's colour never reads the sync component, so it is skipped for that
            // user.
            return ColorFor( user, user != null && !user.isLocalPlayer ? user.GetComponent<MechPaintSync>() : null );
        }

        public static Color ColorFor( NetworkUser user, MechPaintSync sync )
        {
            if ( user == null ) return DefaultColor;

            // The wheel's preview lives only here: nobody else needs it, and only one wheel is open at
            // a time.
            if ( user.isLocalPlayer ) return localPreview ?? SavedColor;

            // A remote player whose colour has not arrived yet is shown as DefaultColor.
            return sync != null && sync.TryGetColor( out var c ) ? c : DefaultColor;
        }

        public static void SaveAndSend( Color c )
        {
            // The colour is still sent when there is no config entry, but SavedColor then yields
            // DefaultColor.
            if ( AC6MechConfig.customPaintColor != null )
                AC6MechConfig.customPaintColor.Value = ColorUtility.ToHtmlStringRGB( c );

            // Every local player is sent the same saved colour, since there is one config value.
            foreach ( var user in NetworkUser.readOnlyLocalPlayersList )
                SendLocalColor( user );
        }

        public static void SendLocalColor( NetworkUser user )
        {
            if ( user == null || !user.isLocalPlayer ) return;

            var conn = ClientScene.readyConnection;
            // Before a connection is ready nothing is sent; OnStartLocalPlayer sends again later.
            if ( conn == null ) return;

            // The id must match the one registered in OnStartServer; the colour is turned into a
            // Color32, so each channel is rounded to 8 bits.
            conn.Send( AC6MechStaticValues.customPaintMsgType, new PaintMessage
            {
                userNetId = user.netId,
                color = SavedColor
            } );
        }

        // ***********************************************************
        //  NetworkManager: the host registers the paint message handler whenever its server starts.
        // ***********************************************************
        internal static void OnStartServer( Action< NetworkManagerSystem > orig, NetworkManagerSystem self )
        {
            orig( self );
            // Registered after orig so the handler goes in once the server has started.
            NetworkServer.RegisterHandler( AC6MechStaticValues.customPaintMsgType, ServerHandlePaint );
        }

        private static void ServerHandlePaint( NetworkMessage netMsg )
        {
            var msg   = netMsg.ReadMessage< PaintMessage >();
            var obj   = NetworkServer.FindLocalObject( msg.userNetId );
            var user  = obj ? obj.GetComponent< NetworkUser >() : null;
            var sync  = obj ? obj.GetComponent< MechPaintSync >() : null;
            // Drops messages for ids that are unknown or belong to something other than a player.
            if ( user == null || sync == null ) return;

            // Trust only the sender that owns this player, or anyone could recolour the whole lobby.
            if ( user.connectionToClient != netMsg.conn )
            {
                Log.Warning( "[AC6] Custom Paint: ignored a colour for a player the sender does not own." );
                return;
            }

            sync.ServerSetColor( msg.color );
        }

        internal static void OnNetworkManagerInit( Action< NetworkManagerSystem, NetworkManagerConfiguration > orig,
                                                   NetworkManagerSystem self, NetworkManagerConfiguration config )
        {
            orig( self, config );

            // Insurance: if OnLoad's attempt missed the player prefab, retry here instead.
            PatchPlayerPrefab( self.playerPrefab );
        }

        private static void PatchPlayerPrefab( GameObject prefab )
        {
            // A prefab with no NetworkUser is passed over without setting the flag, so a later
            // call can still patch the right one.
            if ( playerPrefabPatched || prefab == null || prefab.GetComponent< NetworkUser >() == null ) return;

            // Checked first so the prefab never ends up with two sync components.
            if ( prefab.GetComponent< MechPaintSync >() == null )
                prefab.AddComponent< MechPaintSync >();

            playerPrefabPatched = true;
            Log.Info( "[AC6] Custom Paint: colour sync attached to " + prefab.name );
        }

        // ***********************************************************
        //  Loadout screen: after vanilla rebuilds the panel, the weapon bay UI is attached and the
        //  paint skin's button opens that panel's colour wheel.
        // ***********************************************************
        internal static void OnLoadoutPanelRebuild( Action< LoadoutPanelController > orig, LoadoutPanelController self )
        {
            // Closed before orig rebuilds, so no wheel stays tied to the buttons being replaced.
            MechPaintPicker.CloseFor( self );
            orig( self );
            // A failure in the weapon bay UI must not keep the paint button from being wired
            // below.
            try
            {
                WeaponBayLoadoutUI.Attach( self );
            }
            catch ( Exception e )
            {
                Log.Warning( "[AC6] weapon bay loadout UI not attached: " + e.Message );
            }

            if ( icon == null ) return;

            foreach ( var button in self.GetComponentsInChildren< HGButton >( includeInactive: true ) )
            {
                // The paint skin's button is recognised only by showing the wheel sprite itself,
                // compared by reference.
                if ( !( button.targetGraphic is Image graphic ) || graphic.sprite != icon ) continue;

                // Copied to a local so the click handler keeps the panel it was built for.
                var panel = self;
                button.onClick.AddListener( ( ) => MechPaintPicker.Open( panel ) );
            }
        }

        /// <summary>The wheel's colours as a texture: hue around the centre, saturation outward.</summary>
        public static Texture2D CreateWheelTexture( int size )
        {
            var tex = new Texture2D( size, size, TextureFormat.RGBA32, false );
            tex.wrapMode = TextureWrapMode.Clamp;

            // For size 128, radius is 64; the pixel at x = 0 has dx = (0.5 - 64) / 64 ≈ -0.99.
            float radius = size * 0.5f;
            var   pixels = new Color[ size * size ];

            for ( int y = 0; y < size; y++ )
            for ( int x = 0; x < size; x++ )
            {
                // [-1,1], +y up; a half-pixel offset puts the ring through pixel centres instead of edges.
                float dx = ( x + 0.5f - radius ) / radius;
                float dy = ( y + 0.5f - radius ) / radius;
                float r  = Mathf.Sqrt( dx * dx + dy * dy );

                var c = Color.HSVToRGB( Hue( dx, dy ), Mathf.Clamp01( r ), 1f );
                // Alpha is 1 from one pixel inside the rim and 0 outside it; with radius 64, r =
                // 1.0078 gives 0.
                c.a = Mathf.Clamp01( ( 1f - r ) * radius ); // 1px antialiased edge
                pixels[ y * size + x ] = c;
            }

            tex.SetPixels( pixels );
            tex.Apply();
            return tex;
        }

        public static float Hue( float dx, float dy )
            => Mathf.Repeat( Mathf.Atan2( dy, dx ) / ( 2f * Mathf.PI ), 1f );

        private static Sprite CreateWheelSprite( int size )
        {
            return Sprite.Create( CreateWheelTexture( size ), new Rect( 0, 0, size, size ), new Vector2( 0.5f, 0.5f ) );
        }
    }

    public class MechPaintSync : NetworkBehaviour
    {
        private Color32 color;
        private bool    hasColor;
        /// <summary>
        /// Must match what OnSerialize writes after the dirty bits: one bool byte and four colour
        /// bytes.
        /// </summary>
        private const int DataBytes = 5; // bool + 4 colour bytes

        private static bool warnedBadStream;

        /// <summary>False until the host has sent a colour; the caller then falls back to the default.</summary>
        public bool TryGetColor( out Color c )
        {
            c = color;
            return hasColor;
        }

        public void ServerSetColor( Color32 c )
        {
            // Only the host holds the authoritative colour; on a client this call does nothing.
            if ( !NetworkServer.active ) return;

            color = c;
            hasColor = true;
            SetDirtyBit( 1u ); // changes propagate on the next send, and late joiners get it in their baseline
        }

        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();

            // The last message this sent may not survive the stop/start cycle between runs: push again.
            AC6MechPaint.SendLocalColor( GetComponent< NetworkUser >() );
        }

        public override bool OnSerialize( NetworkWriter writer, bool initialState )
        {
            if ( initialState )
            {
                writer.Write( hasColor );
                writer.Write( color );
                return true;
            }

            uint dirty = syncVarDirtyBits;
            writer.WritePackedUInt32( dirty );
            // Returning false tells UNET this object had no change to send.
            if ( dirty == 0u ) return false; // nothing changed since the last send: write nothing

            writer.Write( hasColor );
            writer.Write( color );
            return true;
        }

        public override void OnDeserialize( NetworkReader reader, bool initialState )
        {
            try
            {
                if ( !initialState )
                {
                    // A short stream is ignored and the old colour is kept.
                    if ( Remaining( reader ) < 1 ) return;
                    if ( reader.ReadPackedUInt32() == 0u ) return;
                }

                if ( Remaining( reader ) < DataBytes ) return; // a stream written by an unrelated build

                hasColor = reader.ReadBoolean();
                color = reader.ReadColor32();
            }
            catch ( Exception e )
            {
                // e.g. another mod patching NetworkUser's serialization layout on this machine only.
                if ( !warnedBadStream )
                    Log.Warning( "[AC6] Custom Paint: unreadable colour data (a mod changed the NetworkUser on one machine?), colour left as it was: " + e.Message );

                // Set even after the first warning so the log is written only once per session.
                warnedBadStream = true;
            }
        }

        private static long Remaining( NetworkReader reader ) => reader.Length - reader.Position;
    }

    // ***********************************************************
    //  Colour transport: a client sends its player's colour to the host.
    // ***********************************************************
    internal class PaintMessage : MessageBase
    {
        public NetworkInstanceId userNetId;
        public Color32 color;

        public override void Serialize( NetworkWriter writer )
        {
            writer.Write( userNetId );
            writer.Write( color );
        }

        public override void Deserialize( NetworkReader reader )
        {
            userNetId = reader.ReadNetworkId();
            color = reader.ReadColor32();
        }
    }
}
