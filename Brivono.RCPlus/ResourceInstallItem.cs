/*
 * Immutable record pairing a vehicle id with a resource id and the ResourcePackage to install, all
 * set once by the constructor.
 */
using System;

namespace Brivono.RCPlus {
	public class ResourceInstallItem
	{
		public byte VehicleId { get; private set; }
		
		public Guid ResourceId { get; private set; }
		
		public ResourcePackage Resource { get; private set; }
		
		public ResourceInstallItem(byte vehicleId, Guid resourceId, ResourcePackage resource)
		{
			this.VehicleId = vehicleId;
			this.ResourceId = resourceId;
			this.Resource = resource;
		}
	}
}
