/*
 * Turns a batch of wrappers into one text line and back. Serialize copies the batch and takes
 * MainCntrl's pending hits and death flag, appending them as extra entries. It then writes the
 * time stamp and every entry in a fixed field order. Deserialize splits the line on ';' and ','
 * and rebuilds plain GameObjectWrapperDefault objects, each stamped with the line's time.
 * SetMainCntrl has to be called before Serialize, which reads and resets state on MainCntrl.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace com.middlemind.Eds3.unity {
    /// <summary>
    /// A batch is one line: the batch's time in milliseconds, then one entry per wrapper, each
    /// "id,playerId,typeId,mode,x,y,z,rotX,rotY,rotZ,rotW", all separated by ';' and written in
    /// the invariant culture. The game's pending hits, and its death, ride along as extra entries.
    /// </summary>
    public class HandleGameObjectWrapperSerializationUnity : HandleGameObjectWrapperSerialization {
        private MainCntrl mainCntrl = null;

        public void SetMainCntrl(MainCntrl mainCntrl) {
            this.mainCntrl = mainCntrl;
        }

        public string Serialize(List<GameObjectWrapper> batch) {
            // Copied so the HIT and DEAD entries added below do not end up in the caller's list.
            List<GameObjectWrapper> entries = new List<GameObjectWrapper>(batch);
            // The list is replaced before it is read, so a hit appended meanwhile waits for the
            // next batch.
            List<Hit> hits = this.mainCntrl.GetBulletHits();
            this.mainCntrl.SetBulletHits(new List<Hit>());
            foreach (Hit hit in hits) {
                // A HIT entry carries the shooter as its player id and the player shot in X.
                GameObjectWrapper w = this.NewEntry(GameObjectWrapperDefault.GameObjectWrapperMode.ENUM_HIT, MainCntrl.GameObjectWrapperUnityTypeId.HIT, hit.playerIdShooting);
                w.SetX(hit.playerIdShot);
                entries.Add(w);
            }
            // The flag is not cleared here, so a DEAD entry goes out with every batch for as long
            // as isDead stays true.
            if (this.mainCntrl.isDead) {
                entries.Add(this.NewEntry(GameObjectWrapperDefault.GameObjectWrapperMode.ENUM_DEAD, MainCntrl.GameObjectWrapperUnityTypeId.DEAD, this.mainCntrl.playerId));
            }

            StringBuilder line = new StringBuilder();
            // The stamp is the moment the line is built, in milliseconds since the Unix epoch in
            // UTC, not when the wrappers last changed.
            line.Append(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            foreach (GameObjectWrapper w in entries) {
                line.Append(';');
                // Eleven fields in the order Deserialize reads back by index; the invariant
                // culture keeps '.' as the decimal separator, so a float such as 1.5 is written
                // "1.5" and never "1,5", which would split into an extra field.
                line.Append(string.Join(",", new object[] {
                    w.GetId(), w.GetPlayerId(), w.GetTypeId(), w.GetMode(),
                    w.GetX(), w.GetY(), w.GetZ(), w.GetRotX(), w.GetRotY(), w.GetRotZ(), w.GetRotW()
                }.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))));
            }
            return line.ToString();
        }

        public List<GameObjectWrapper> Deserialize(string line) {
            List<GameObjectWrapper> gows = new List<GameObjectWrapper>();
            string[] entries = line.Split(';');
            // A line holding only the time gives an empty list; an entry with fewer than eleven
            // fields throws IndexOutOfRangeException and a field that is not a number throws
            // FormatException, so the whole line is lost.
            long time = long.Parse(entries[0], CultureInfo.InvariantCulture);
            for (int i = 1; i < entries.Length; i++) {
                string[] f = entries[i].Split(',');
                // Only the eleven serialized values travel, so a rebuilt wrapper has no prefab,
                // instance, rigidbody or gun.
                GameObjectWrapperDefault w = new GameObjectWrapperDefault();
                w.SetId(int.Parse(f[0], CultureInfo.InvariantCulture));
                w.SetPlayerId(int.Parse(f[1], CultureInfo.InvariantCulture));
                w.SetTypeId(int.Parse(f[2], CultureInfo.InvariantCulture));
                w.SetMode(int.Parse(f[3], CultureInfo.InvariantCulture));
                w.SetX(float.Parse(f[4], CultureInfo.InvariantCulture));
                w.SetY(float.Parse(f[5], CultureInfo.InvariantCulture));
                w.SetZ(float.Parse(f[6], CultureInfo.InvariantCulture));
                w.SetRotX(float.Parse(f[7], CultureInfo.InvariantCulture));
                w.SetRotY(float.Parse(f[8], CultureInfo.InvariantCulture));
                w.SetRotZ(float.Parse(f[9], CultureInfo.InvariantCulture));
                w.SetRotW(float.Parse(f[10], CultureInfo.InvariantCulture));
                w.SetLastSerTimeStamp(time);
                gows.Add(w);
            }
            return gows;
        }

        /// <summary>
        /// Each extra entry gets a fresh random id, so two hits by the same shooter in one batch
        /// are still two entries with different ids; the fields not set here keep
        /// GameObjectWrapperDefault's starting values unless the caller sets them.
        /// </summary>
        private GameObjectWrapper NewEntry(GameObjectWrapperDefault.GameObjectWrapperMode mode, MainCntrl.GameObjectWrapperUnityTypeId typeId, int playerId) {
            GameObjectWrapper w = new GameObjectWrapperDefault();
            w.SetId(Random.Shared.Next());
            w.SetMode(GameObjectWrapperDefault.Mode2Int(mode));
            w.SetTypeId((int)typeId);
            w.SetPlayerId(playerId);
            return w;
        }
    }
}
