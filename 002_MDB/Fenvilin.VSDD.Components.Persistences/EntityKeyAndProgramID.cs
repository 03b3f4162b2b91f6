using System;
using System.Collections.Generic;

namespace Fenvilin.VSDD.Components.Persistences
{
    /// <summary>
    /// 部品キーと、その部品の曲げ・ブランクのプログラムIDの組 (見積り出力の対象)。
    /// </summary>
    [Serializable]
    public class EntityKeyAndProgramID
    {
        /// <summary>部品のキー</summary>
        public IEntityKey Key { get; set; }

        /// <summary>曲げプログラムIDの一覧</summary>
        public List<string> BendProgramID { get; set; } = new List<string>();

        /// <summary>ブランクプログラムIDの一覧</summary>
        public List<string> BlankProgramID { get; set; } = new List<string>();
    }
}
