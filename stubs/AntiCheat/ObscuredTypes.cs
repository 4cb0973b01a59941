// Stand-in for Anti-Cheat Toolkit: Obscured* values that simply hold their value (no obfuscation).
namespace CodeStage.AntiCheat.ObscuredTypes
{
	[System.Serializable]
	public struct ObscuredInt
	{
		private int value;

		private ObscuredInt(int value) { this.value = value; }

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.value; }

		public static ObscuredInt operator ++(ObscuredInt input) { return new ObscuredInt(input.value + 1); }
		public static ObscuredInt operator --(ObscuredInt input) { return new ObscuredInt(input.value - 1); }

		public override string ToString() { return value.ToString(); }
	}

	[System.Serializable]
	public struct ObscuredLong
	{
		private long value;

		private ObscuredLong(long value) { this.value = value; }

		public static implicit operator ObscuredLong(long value) { return new ObscuredLong(value); }
		public static implicit operator long(ObscuredLong value) { return value.value; }

		public static ObscuredLong operator ++(ObscuredLong input) { return new ObscuredLong(input.value + 1); }
		public static ObscuredLong operator --(ObscuredLong input) { return new ObscuredLong(input.value - 1); }

		public override string ToString() { return value.ToString(); }
	}

	[System.Serializable]
	public struct ObscuredFloat
	{
		private float value;

		private ObscuredFloat(float value) { this.value = value; }

		public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
		public static implicit operator float(ObscuredFloat value) { return value.value; }

		public static ObscuredFloat operator ++(ObscuredFloat input) { return new ObscuredFloat(input.value + 1); }
		public static ObscuredFloat operator --(ObscuredFloat input) { return new ObscuredFloat(input.value - 1); }

		public override string ToString() { return value.ToString(); }
	}

	[System.Serializable]
	public struct ObscuredDouble
	{
		private double value;

		private ObscuredDouble(double value) { this.value = value; }

		public static implicit operator ObscuredDouble(double value) { return new ObscuredDouble(value); }
		public static implicit operator double(ObscuredDouble value) { return value.value; }

		public static ObscuredDouble operator ++(ObscuredDouble input) { return new ObscuredDouble(input.value + 1); }
		public static ObscuredDouble operator --(ObscuredDouble input) { return new ObscuredDouble(input.value - 1); }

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

	[System.Serializable]
	public sealed class ObscuredString
	{
		private string value;

		private ObscuredString(string value) { this.value = value; }

		public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }
		public static implicit operator string(ObscuredString value) { return value == null ? null : value.value; }

		public override string ToString() { return value; }
	}
}
