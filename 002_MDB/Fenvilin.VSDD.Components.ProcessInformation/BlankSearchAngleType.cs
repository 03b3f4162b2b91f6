namespace Fenvilin.VSDD.Components.ProcessInformation
{
    /// <summary>
    /// 状態検索の検索角度区分（通常/裏技1/裏技2/裏技3）です（クライアントからは int で渡されます）。
    /// 同じ値に版ごとに異なる名前が付いているため、各名前を別名として定義します。
    /// </summary>
    public enum BlankSearchAngleType
    {
        /// <summary>0：通常（割付角度で絞り込まない）</summary>
        Neutral = 0,
        /// <summary><see cref="Neutral"/> の別名</summary>
        CHECKCLASS_NONE = Neutral,

        /// <summary>1：割付角度が未設定（空または 0）のプログラムのみ</summary>
        NonAngle = 1,
        /// <summary><see cref="NonAngle"/> の別名</summary>
        NotAssignmentAngleOnly = NonAngle,
        /// <summary><see cref="NonAngle"/> の別名</summary>
        Angle0 = NonAngle,
        /// <summary><see cref="NonAngle"/> の別名</summary>
        SearchAngleExist = NonAngle,
        /// <summary><see cref="NonAngle"/> の別名</summary>
        Assignment = NonAngle,
        /// <summary><see cref="NonAngle"/> の別名</summary>
        All = NonAngle,

        /// <summary>2：割付角度が未反映（未設定か、角度未設定のものより新しい）のプログラムのみ</summary>
        UnReflectedAngle = 2,
        /// <summary><see cref="UnReflectedAngle"/> の別名</summary>
        NotSimulatedOrNotAssignmentAngleOnly = UnReflectedAngle,
        /// <summary><see cref="UnReflectedAngle"/> の別名</summary>
        Latest = UnReflectedAngle,
        /// <summary><see cref="UnReflectedAngle"/> の別名</summary>
        LatestUpdate = UnReflectedAngle,
        /// <summary><see cref="UnReflectedAngle"/> の別名</summary>
        NotSearchAngle = UnReflectedAngle,
        /// <summary><see cref="UnReflectedAngle"/> の別名</summary>
        FrequentlySelected = UnReflectedAngle,

        /// <summary>3：プログラム ID のみの条件による検索</summary>
        PROGRAM_ID = 3,
    }
}
