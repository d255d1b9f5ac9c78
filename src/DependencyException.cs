/*
 * Defines an exception type carrying an optional message and inner exception, nothing more.
 */
using System;

namespace WinMP3Packer
{
	public class DependencyException : Exception {
		public DependencyException() {}
		public DependencyException(string message) : base(message) {}
		public DependencyException(string message, Exception innerException) : base(message, innerException) {}
	}
}
