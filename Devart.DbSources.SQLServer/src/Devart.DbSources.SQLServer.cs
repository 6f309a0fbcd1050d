/// <summary>
/// Keeps definition text for database entities in one in-memory stream, used in two phases. Store
/// and WriteValue append each string's UTF-16 bytes to the stream and record where they sit under a
/// 64-bit key built from the entity. FinishWriting ends the writing phase, rewinds the stream and
/// opens a reader. After that, ReadDefinition, ReadValue and GetPart find the key's byte range and
/// rebuild the string. Dispose releases the stream, and later reads or writes throw
/// ObjectDisposedException.
/// </summary>
internal sealed class DefinitionCache : Devart.DbEntities.IPartProvider, System.IDisposable {
	
	public DefinitionCache() {
		this.slots = new System.Collections.Generic.Dictionary<long, DefinitionCache.CacheSlot>();
		this.stream = new System.IO.MemoryStream();
		this.writer = new DelegatingStream(this.stream);
	}
	
	public void Store(Devart.DbEntities.IDbEntity entity, string definition) {
		if (entity == null) {
			throw new System.ArgumentNullException("entity", "The reference to an entity must not be NULL.");
		}
		int num;
		int num2 = 0;
		this.GetKeyParts(entity, out num, out num2);
		this.WriteValue(num, num2, definition);
	}
	
	/// <summary>
	/// Builds the key pair from the entity kind: a numbered procedure uses its parent ID and
	/// procedure number, a column uses its parent ID and its own ID, an XML schema collection uses
	/// Sequence and ID, and any other entity uses its ID with subId 0.
	/// </summary>
	private void GetKeyParts(Devart.DbEntities.IDbEntity entity, out int id, out int subId) {
		if (entity.EntityType == "NumberedProcedure") {
			Devart.DbEntities.SQLServer.INumberedProcedure numberedProcedure = (Devart.DbEntities.SQLServer.INumberedProcedure)entity;
			subId = numberedProcedure.ProcNumber;
			id = (int)entity.Parent.ID;
			return;
		}
		if (entity.EntityType == "Column") {
			subId = (int)entity.ID;
			id = (int)entity.Parent.ID;
			return;
		}
		if (entity.EntityType == "XmlSchemaCollection") {
			SqlXmlSchemaCollection schemaCollection = (SqlXmlSchemaCollection)entity;
			subId = (int)schemaCollection.ID;
			id = schemaCollection.Sequence;
			return;
		}
		id = (int)entity.ID;
		subId = 0;
	}
	
	public unsafe void WriteValue(int id, int subId, string value) {
		if (this.stream == null) {
			throw new System.ObjectDisposedException("The definition cache is disposed.");
		}
		if (this.writer == null) {
			throw new System.InvalidOperationException("The writing to cache is finished.");
		}
		DefinitionCache.CacheSlot slot;
		if (string.IsNullOrEmpty(value)) {
			slot = new	DefinitionCache.CacheSlot
			{
				Offset = 0, 
				Length = 0
			};
		} else {
			// Each UTF-16 char takes two bytes, so "abc" needs 6.
			int num = value.Length * 2;
			slot = new	DefinitionCache.CacheSlot
			{
				// The offset is read before writing, so it points at the first byte of this value.
				Offset = (int)this.writer.Position, 
				Length = num
			};
			// The shared buffer only grows, so it always fits the longest value written, which
			// lets ReadValue read any slot into it.
			if (this.buffer == null) {
				this.buffer = new byte[num];
			} else if (this.buffer.Length < num) {
				global::System.Array.Resize<byte>(ref this.buffer, num);
			}
			fixed (byte* ptr = this.buffer)
			{
				fixed (char* ptr2 = value)
				{
					// This copies the string's raw char memory, so the bytes keep the in-memory
					// UTF-16 layout.
					MemoryCopy.CopyBlock((byte*)ptr2, ptr, num);
				}
			}
			this.writer.Write(this.buffer, 0, num);
		}
		// subId fills the high 32 bits: id 5 with subId 2 gives 5 + 2*4294967296 = 8589934597.
		// Writing the same key again replaces its slot.
		long key = (long)id + (long)subId * 4294967296L;
		this.slots[key] = slot;
	}
	
	public void FinishWriting() {
		if (this.writer != null) {
			this.writer.Close();
			this.writer.Dispose();
			this.writer = null;
			// Rewinds the stream so the reader starts over the written data; from now on
			// WriteValue throws because writer is null.
			this.stream.Position = 0L;
			this.reader = new DelegatingStream(this.stream);
		}
	}
	
	public string ReadDefinition(Devart.DbEntities.IDbEntity entity) {
		if (entity == null) {
			throw new System.ArgumentNullException("entity", "The reference to an entity must not be NULL.");
		}
		int num;
		int num2 = 0;
		this.GetKeyParts(entity, out num, out num2);
		return this.ReadValue(num, num2);
	}
	
	public unsafe string ReadValue(int id, int subId) {
		if (this.stream == null) {
			throw new System.ObjectDisposedException("The definition cache is disposed.");
		}
		if (this.reader == null) {
			throw new System.InvalidOperationException("You must finish writing before access the cache.");
		}
		long key = (long)id + (long)subId * 4294967296L;
		DefinitionCache.CacheSlot slot;
		if (!this.slots.TryGetValue(key, out slot)) {
			throw new Devart.DbEntities.PartNotAvailableException("Definition", null, "No value in the cache for part 'Definition' of entity with ID=" + key);
		}
		// Null and empty values were both stored with length 0, so both come back as an empty
		// string without touching the buffer.
		if (slot.Length == 0) {
			return string.Empty;
		}
		this.reader.Position = (long)slot.Offset;
		this.reader.Read(this.buffer, 0, slot.Length);
		string result;
		fixed (byte* ptr = this.buffer)
		{
			// Shifting right by one turns the byte count back into a char count.
			result = new string((char*)ptr, 0, slot.Length >> 1);
		}
		return result;
	}
	
	/// <summary>
	/// partName is ignored; a missing key makes ReadValue throw PartNotAvailableException.
	/// </summary>
	public object GetPart(Devart.DbEntities.IDbEntity entity, string partName) {
		return this.ReadDefinition(entity);
	}
	
	public bool IsPartAvailable(Devart.DbEntities.IDbEntity entity, string partName) {
		if (entity == null) {
			throw new System.ArgumentNullException("entity", "The reference to an entity must not be NULL.");
		}
		if (string.IsNullOrEmpty(partName)) {
			throw new System.ArgumentNullException("partName", "The name of an entity part must not be empty.");
		}
		int num;
		int num2 = 0;
		this.GetKeyParts(entity, out num, out num2);
		// Uses the same key formula as WriteValue and ReadValue, and works even before
		// FinishWriting.
		long key = (long)num + (long)num2 * 4294967296L;
		return this.slots.ContainsKey(key);
	}
	
	/// <summary>
	/// A second call does nothing because stream is already null.
	/// </summary>
	public void Dispose() {
		if (this.stream != null) {
			this.stream.Dispose();
			this.stream = null;
			this.buffer = null;
		}
	}
	private System.IO.MemoryStream stream;
	private System.IO.Stream writer;
	private System.IO.Stream reader;
	/// <summary>
	/// The byte range of one stored value inside the stream.
	/// </summary>
	private struct CacheSlot {
		public int Offset;
		public int Length;
	}
	private System.Collections.Generic.Dictionary<long, DefinitionCache.CacheSlot> slots;
	private byte[] buffer;
}
