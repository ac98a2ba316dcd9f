/*
 * Runs checks on a progress scheme read from a TextAsset. Validate deserializes the scheme. The
 * callback builds an activity pool wired to the song catalog and a fresh history manager,
 * validates the scheme, and runs a progress-manager test over a new path. It then starts a
 * migration test coroutine with the value 1000.
 */
using Peldevio;
using Peldevio.Activity;
using Peldevio.Serializer;
using Peldevio.Validation;
using UnityEngine;

namespace Melnovel
{
    public class Validation : BasicBehaviour
    {
        #region Inspector-bound fields

        [Header("Scheme")]
        [SerializeField]
        private TextAsset schemeDefinition;

        [Header("Song catalog")]
        [SerializeField]
        private SongCatalog songCatalog;

        #endregion

        public void Validate()
        {
            var deserializer = new ProgressSchemeDeserializer { SchemeDefinition = schemeDefinition.text };
            // Everything else runs only when the deserializer calls back with the parsed scheme.
            deserializer.Deserialize(scheme => { ValidateWithScheme(scheme); });
        }

        void ValidateWithScheme(IProgressScheme scheme)
        {
            var pool = new ActivityPool();
            pool.SongPlayActivityPool.SongCatalog = songCatalog;
            pool.HistoryManager = new ActivityResultHistoryManager();

            var validation = new ProgressValidation { CompleteActivity = ActivityCompletion.CompleteActivity };
            validation.ValidateProgressScheme(scheme);
            validation.TestProgressManager(scheme, new ProgressPath(), pool);

            StartCoroutine(ProgressMigration.TestMigration(scheme, songCatalog, 1000));
        }
    }
}
