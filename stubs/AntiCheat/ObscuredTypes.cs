// Stand-in for Anti-Cheat Toolkit: Obscured* values that simply hold their value (no obfuscation).
namespace CodeStage.AntiCheat.ObscuredTypes
{
	[System.Serializable]
	public struct ObscuredInt
	{
		/// <summary>
		/// The value is held as is, unlike Anti-Cheat Toolkit, whose obscured types keep it
		/// encrypted with a random crypto key in memory.
		/// </summary>
		private int value;

		private ObscuredInt(int value) { this.value = value; }

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.value; }

		public static ObscuredInt operator ++(ObscuredInt input) { return new ObscuredInt(input.value + 1); }
		public static ObscuredInt operator --(ObscuredInt input) { return new ObscuredInt(input.value - 1); }

		public override string ToString() { return value.ToString(); }
	}

	[System.Serializable]
	public struct ObscuredFloat
	{
		private float value;

		private ObscuredFloat(float value) { this.value = value; }

		public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
		public static implicit operator float(ObscuredFloat value) { return value.value; }

		public override string ToString() { return value.ToString(); }
	}

	[System.Serializable]
	public struct ObscuredDouble
	{
		private double value;

		private ObscuredDouble(double value) { this.value = value; }

		public static implicit operator ObscuredDouble(double value) { return new ObscuredDouble(value); }
		public static implicit operator double(ObscuredDouble value) { return value.value; }

		public override string ToString() { return value.ToString(); }
	}

	[System.Serializable]
	public struct ObscuredBool
	{
		private bool value;

		private ObscuredBool(bool value) { this.value = value; }

		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool value) { return value.value; }

		public override string ToString() { return value.ToString(); }
	}
}
