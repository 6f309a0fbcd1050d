using Devart.DbEntities;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

// Names of the spatial index tessellation schemes.
	public static class SpatialGridNames
	{
		// Spatial index tessellation scheme names used in SpatialIndex.TesselationScheme 
		public static readonly string GeometryGrid = "GEOMETRY_GRID";
		/// <summary>
		/// These values are the scheme names that TesselationScheme holds; compare against them,
		/// not against literal strings.
		/// </summary>
		public static readonly string GeometryAutoGrid = "GEOMETRY_AUTO_GRID";
		public static readonly string GeographyGrid = "GEOGRAPHY_GRID";
		public static readonly string GeographyAutoGrid = "GEOGRAPHY_AUTO_GRID";
	}
