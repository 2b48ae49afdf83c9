/*
 * Wraps a fixed id and string value as a read-only installation variable; ToString yields the
 * value, and Equals compares values, including against plain strings.
 */
using System;

namespace SelmeTix.Installation {
	public class ReadOnlyStringInstallationVariableValue : IReadOnlyInstallationVariable {
		public string ID { get; private set; }
		public string Value { get; private set; }

		public ReadOnlyStringInstallationVariableValue(string id, string value) {
			this.ID = id;
			this.Value = value;
		}

		public override string ToString() {
			return this.Value;
		}

		/// <summary>
		/// The hash is taken from ID alone.
		/// </summary>
		public override int GetHashCode() {
			return this.ID.GetHashCode();
		}

		public override bool Equals(object obj) {
			if (obj is IReadOnlyInstallationVariable) {
				return this.Value.Equals(((IReadOnlyInstallationVariable)obj).Value);
			}
			if (obj is string) return this.Value.Equals((string)obj);
			return false;
		}
	}
}
