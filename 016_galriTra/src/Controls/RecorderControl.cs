/*
 * Declares callbacks for recorder channel levels, for player position and duration, and for player
 * files done.
 */
using System.Windows.Forms;

namespace galriTra.Controls
{
    public delegate void Recorder_AvgLevelEventHandler(uint leftLevel, uint rightLevel, uint ceiling, uint duration);
    public delegate void Player_ProgressHandler(uint curPosition, uint duration);
    public delegate void Player_OnFilesDoneHandler();
}
