/*
 * Keeps one bit per hand recording whether that hand's weapon is swapped, for the mech this object
 * belongs to. Only the server changes it through ServerSet, which marks the object dirty so the
 * byte is sent to clients. Each client reads it in OnDeserialize and has the weapon bay controller
 * reconcile to it.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace AC6Mod.Mech
{
    // Which hands are swapped, synced so every player sees the mech's loadout.
    [RequireComponent( typeof( NetworkIdentity ) )]
    public class WeaponBaySync : NetworkBehaviour
    {
        private byte swappedBits;

        /// <summary>
        /// Left is bit 2 and any other hand bit 1, so both swapped gives 3.
        /// </summary>
        private static byte Bit( WeaponHand h ) => h == WeaponHand.Left ? (byte) 2 : (byte) 1;

        public bool Swapped( WeaponHand h ) => ( swappedBits & Bit( h ) ) != 0;

        public void ServerSet( WeaponHand h, bool swapped )
        {
            if ( !NetworkServer.active ) return;

            var next = swapped ? (byte) ( swappedBits | Bit( h ) ) : (byte) ( swappedBits & ~Bit( h ) );
            // Setting a hand to the state it already has marks nothing dirty.
            if ( next == swappedBits ) return;

            swappedBits = next;
            SetDirtyBit( 1u );
        }

        public override bool OnSerialize( NetworkWriter writer, bool initialState )
        {
            if ( initialState )
            {
                writer.Write( swappedBits );
                return true;
            }

            uint dirty = syncVarDirtyBits;
            writer.WritePackedUInt32( dirty );
            // With nothing dirty only the packed zero is written, and OnDeserialize stops after
            // reading it.
            if ( dirty == 0u ) return false;

            writer.Write( swappedBits );
            return true;
        }

        public override void OnDeserialize( NetworkReader reader, bool initialState )
        {
            // The initial state has no dirty mask, which matches OnSerialize's initialState
            // branch.
            if ( !initialState && reader.ReadPackedUInt32() == 0u ) return;

            swappedBits = reader.ReadByte();

            // The state may arrive after the weapon bay has already been set up: re-apply it.
            var bay = GetComponent< AC6WeaponBayController >();
            if ( bay != null ) bay.ReconcileFromSync();
        }
    }
}
