using System;

namespace Velbero.FT.Application.Commands
{
    public partial class FTMasterTimeResponseCommand
    {
        /// <summary>
        /// Reads FTSystemTime from the 8 bytes of UTC ticks that the constructor writes to
        /// CommandData.
        /// </summary>
        private void ProcessDateTime()
        {
            FTSystemTime = new DateTime(BitConverter.ToInt64(CommandData, 0), DateTimeKind.Utc);
        }
    }
}
