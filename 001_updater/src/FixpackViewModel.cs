/*
 * Exposes three settable collection views over fix packs, history entries and hidden history.
 */
using System.ComponentModel;
namespace updater
{
    class FixpackViewModel
    {
        public ICollectionView Fixpacks { get; set; }
        public ICollectionView Historys { get; set; }
        public ICollectionView HiddenHistory { get; set; }
    }
}
