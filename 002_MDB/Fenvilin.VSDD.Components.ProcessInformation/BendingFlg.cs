namespace Fenvilin.VSDD.Components.ProcessInformation
{
    /// <summary>
    /// 曲げデータ検索の絞り込み区分です（クライアントからは int で渡されます）。
    /// 0：ロボット、非ロボットを問わず曲げは全部。
    /// 同じ値に版ごとに異なる名前が付いているため、各名前を別名として定義します。
    /// </summary>
    public enum BendingFlg
    {
        /// <summary>1：非ロボット曲げしか検索しない（インスタンスのある曲げ・SDD のみ）</summary>
        PressBending = 1,
        /// <summary><see cref="PressBending"/> の別名</summary>
        Normal = PressBending,
        /// <summary><see cref="PressBending"/> の別名</summary>
        Off = PressBending,
        /// <summary><see cref="PressBending"/> の別名</summary>
        BendingOnly = PressBending,
        /// <summary><see cref="PressBending"/> の別名（フレームフォルダ除く）</summary>
        Bending = PressBending,
        /// <summary><see cref="PressBending"/> の別名（フレームフォルダ除く）</summary>
        not = PressBending,

        /// <summary>2：ロボット曲げしか検索しない（インスタンスの無いパーツのロボット曲げのみ）</summary>
        RobotBending = 2,
        /// <summary><see cref="RobotBending"/> の別名</summary>
        OnlyRobot = RobotBending,
        /// <summary><see cref="RobotBending"/> の別名</summary>
        NC = RobotBending,
        /// <summary><see cref="RobotBending"/> の別名（フレームフォルダのみ）</summary>
        NonBending = RobotBending,
        /// <summary><see cref="RobotBending"/> の別名（フレームフォルダのみ）</summary>
        only = RobotBending,
    }
}
