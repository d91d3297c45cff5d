using System;
using Velbero.FT.Transmitters;
using Xunit;

namespace Velbero.Tests
{
	public class TransmittersTests
	{
		[Fact]
		public void ShortUnknownOrMalformedFramesThrow()
		{
			byte[] pressure = new byte[14];
			pressure[0] = 129;
			byte[] rssi = new RSSITransmitter(55, -71).ToBytes();
			rssi[0] = 0xCE;

			Assert.ThrowsAny<Exception>(() => TransmitterProcessor.GetTransmitterObject(129, pressure));
			Assert.ThrowsAny<Exception>(() => TransmitterProcessor.GetTransmitterObject(237, new byte[] { 0xED, 0, 7, 0, 0, 0, 0 }));
			Assert.ThrowsAny<Exception>(() => new StatusTransmitter(new byte[] { 0xCF, 1, 0, 0 }));
			Assert.ThrowsAny<Exception>(() => new StatusTransmitter(rssi));
		}
	}
}
