/*
 * Keeps upgrade items in an insertion-ordered, non-synchronized IDictionary backed by a list of
 * DictionaryEntry, where every lookup is a linear scan. Enumeration works on a copy of the
 * entries, so callers may remove or add entries inside a foreach. Two static builders read the
 * package nodes of the updater meta file under XmlMutex and return either the hidden packages or
 * the installed and post-state ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace updater
{
	public class Upgrade : IDictionary
	{
		readonly List< DictionaryEntry > items;

		#region IDictionary methods

		/// <summary>
		/// Items are keyed by ObjectId; a later item with a repeated ObjectId replaces the earlier
		/// one.
		/// </summary>
		public Upgrade( UpgradeItem[] upgradeItemList = null )
		{
			items = new List< DictionaryEntry >();

			if ( upgradeItemList != null )
			{
				foreach ( UpgradeItem item in upgradeItemList )
				{
					Add( item.ObjectId, item );
				}
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public bool Contains( object key )
		{
			int index;

			return TryGetIndexOfKey( key, out index );
		}

		public bool IsFixedSize
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// A key that is not present is ignored.
		/// </summary>
		public void Remove( object key )
		{
			if ( null == key )
			{
				throw new ArgumentNullException( "key" );
			}

			int index;

			if ( TryGetIndexOfKey( key, out index ) )
			{
				items.RemoveAt( index );
			}
		}

		public void Clear()
		{
			items.Clear();
		}

		/// <summary>
		/// An existing key is removed and the pair appended, so replacing moves it to the end: Add
		/// A, Add B, Add A gives the order B, A.
		/// </summary>
		public void Add( object key, object value )
		{
			int index;

			if ( TryGetIndexOfKey( key, out index ) )
			{
				items.RemoveAt( index );
			}

			items.Add( new DictionaryEntry( key, value ) );
		}

		public ICollection Keys
		{
			get
			{
				object[] keys = new object[ items.Count ];

				for ( int i = 0; i < items.Count; ++i )
				{
					keys[ i ] = items[ i ].Key;
				}

				return keys;
			}
		}

		public ICollection Values
		{
			get
			{
				object[] values = new object[ items.Count ];

				for ( int i = 0; i < items.Count; ++i )
				{
					values[ i ] = items[ i ].Value;
				}

				return values;
			}
		}

		/// <summary>
		/// Values are compared by reference, so passing the same object again leaves the entry in
		/// place, while a different object re-appends it at the end.
		/// </summary>
		public void Update( object key, object value )
		{
			int index;

			if ( TryGetIndexOfKey( key, out index ) )
			{
				if ( items[ index ].Value != value )
				{
					Remove( key );
					Add( key, value );
				}
			}
			else
			{
				Add( key, value );
			}
		}

		public object this[ object key ]
		{
			// A missing key gives null rather than an exception.
			get
			{
				int index;

				if ( TryGetIndexOfKey( key, out index ) )
				{
					return items[ index ].Value;
				}
				else
				{
					return null;
				}
			}
			// Setting moves the key to the end, just as Add does.
			set
			{
				int index;

				if ( TryGetIndexOfKey( key, out index ) )
				{
					Remove( key );
					Add( key, value );
				}
				else
				{
					Add( key, value );
				}
			}
		}

		/// <summary>
		/// Uses the stored key's Equals and stops at the first match; on no match index ends equal
		/// to Count.
		/// </summary>
		bool TryGetIndexOfKey( object key, out int index )
		{
			index = 0;

			while ( index < items.Count )
			{
				if ( items[ index ].Key.Equals( key ) )
				{
					return true;
				}

				++index;
			}

			return false;
		}

		public IDictionaryEnumerator GetEnumerator()
		{
			return new UpgradeEnumerator( this );
		}

		#endregion

		#region ICollection methods

		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		public object SyncRoot
		{
			get
			{
				return ( (ICollection) items ).SyncRoot;
			}
		}

		public int Count
		{
			get
			{
				return items.Count;
			}
		}

		public void CopyTo( Array array, int index )
		{
			( (ICollection) items ).CopyTo( array, index );
		}

		#endregion

		#region IEnumerable methods

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ( (IDictionary) this ).GetEnumerator();
		}

		#endregion

		#region IDictionaryEnumerator implementation

		class UpgradeEnumerator : IDictionaryEnumerator
		{
			readonly List< DictionaryEntry > items;
			int index = -1;

			public UpgradeEnumerator( Upgrade upgrade )
			{
				// ToList copies the entries, so later changes to the Upgrade do not affect this
				// enumeration, which lets CheckUpgradesJob remove entries inside its loops.
				items = upgrade.items.ToList();
			}

			public object Current
			{
				get
				{
					ValidateIndex();
					return items[ index ];
				}
			}

			public DictionaryEntry Entry
			{
				get
				{
					return (DictionaryEntry) Current;
				}
			}

			public object Key
			{
				get
				{
					ValidateIndex();
					return items[ index ].Key;
				}
			}

			public object Value
			{
				get
				{
					ValidateIndex();
					return items[ index ].Value;
				}
			}

			public bool MoveNext()
			{
				// The index stops at the last entry, so Current stays on it after MoveNext returns
				// false; ValidateIndex throws only before the first successful MoveNext or after
				// Reset.
				if ( index < ( items.Count - 1 ) )
				{
					++index;
					return true;
				}

				return false;
			}

			void ValidateIndex()
			{
				if ( ( index < 0 ) || ( index >= items.Count ) )
				{
					throw new InvalidOperationException( "Enumerator is before or after the collection." );
				}
			}

			public void Reset()
			{
				index = -1;
			}
		}

		#endregion

		#region static methods

		/// <summary>
		/// Returns only hidden packages. A failed load leaves the node list null, the loop throws
		/// into the catch and the result is empty; a node without objId ends the loop with the
		/// items found so far.
		/// </summary>
		public static Upgrade HiddenHistoryInit()
		{
			Upgrade hiddenHistoryUpgrade = new Upgrade();

				XmlNodeList hiddenLists = null;
				
				UpdaterEnvironment.XmlMutex.WaitOne();

				try
				{
					XmlDocument doc = new XmlDocument();
					doc.Load( UpdaterEnvironment.UpdaterMetaFilePath );
					hiddenLists = doc.SelectNodes( "/updater2/packages/node" );
				}
				catch ( Exception e )
				{
					updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, e.ToString(), "" );
				}

				UpdaterEnvironment.XmlMutex.ReleaseMutex();

				try
				{
					foreach ( XmlNode node in hiddenLists )
					{
						UpgradeItem item = new UpgradeItem( node.Attributes[ "objId" ].Value );
						if ( item.IsHidden )
						{
							hiddenHistoryUpgrade.Update( item.ObjectId, item );
						}
					}
				}
				catch ( Exception e )
				{
					updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, e.ToString(), "" );
				}

			return hiddenHistoryUpgrade;
		}

		public static Upgrade UpgradeHistoryInit()
		{
			Upgrade upgradeHistoryUpgrade = new Upgrade();

			XmlNodeList upgradeLists = null;

			UpdaterEnvironment.XmlMutex.WaitOne();

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load( UpdaterEnvironment.UpdaterMetaFilePath );
				upgradeLists = doc.SelectNodes( "/updater2/packages/node" );
			}
			catch ( Exception e )
			{
				updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, e.ToString(), "" );
			}

			UpdaterEnvironment.XmlMutex.ReleaseMutex();

			try
			{
				foreach ( XmlNode node in upgradeLists )
				{
					UpgradeItem item = new UpgradeItem( node.Attributes[ "objId" ].Value );

					if ( item.FPStatus == UpgradeItem.FixpackStatus.INSTALLED || item.FPStatus == UpgradeItem.FixpackStatus.POST )
					{
						// When IsLaunchPostAfterReboot is set, POST items have their post command
						// run while being collected; both INSTALLED and POST items are returned.
						if ( UpdaterEnvironment.IsLaunchPostAfterReboot && item.FPStatus == UpgradeItem.FixpackStatus.POST )
						{
							item.RunPostCommand();
						}

						upgradeHistoryUpgrade.Update( item.ObjectId, item );
					}
				}
			}
			catch ( Exception e )
			{
				updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, e.ToString(), "" );
			}

			return upgradeHistoryUpgrade;
		}

		#endregion
	}
}
