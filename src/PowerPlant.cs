/*
 * Keeps one Circuit per group ID, with indices matching IDs from 1 to circuitCount, and attaches
 * or detaches Relays by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelraNix.Engine
{
	public class PowerPlant
	{
		List<Circuit> _circuits = new List<Circuit>(); // 0 = unused. 

		public PowerPlant(int circuitCount)
		{
			for (int i = 0; i <= circuitCount; ++i)
				_circuits.Add(new Circuit(i));
		}

		public void DisconnectAll()
		{
			foreach (var circuit in _circuits)
				circuit.ClearAll();
		}

		public void ConnectRelay(Relay relay, int groupID)
		{
			if (groupID < 0 || groupID >= _circuits.Count)
				return;

			_circuits[groupID].AddRelay(relay);
		}

		/// <summary>
		/// Unlike ConnectRelay, the ID is not range-checked, so a bad ID throws from the list
		/// indexer.
		/// </summary>
		public void DisconnectRelay(Relay relay, int groupID)
		{
			_circuits[groupID].RemoveRelay(relay);
		}
	}
}
