/*
 * Builds the view for an entity model: objects get a bare GameObject with HexObjectView, while
 * creatures, squads and heroes get the view their database entry creates for their uid. Each built
 * view is then initialized from the model; an unmatched model type yields null and builds nothing.
 */
using UnityEngine;

namespace SOLNEVO
{
    public static class HexEntityViewFactory
    {
        public static HexEntityView Create(Transform parent, IEntityModelForView modelForView, bool isStrategic) {
            HexEntityView view;
            switch (modelForView) {
            case HexObjectModel:
                view = new GameObject(nameof(HexObjectView)).AddComponent<HexObjectView>();
                view.transform.SetParent(parent, false);
                break;
            case HexCreatureModel:
                view = HexDatabase.Instance.GetCreature(modelForView.Uid).GetView(parent, isStrategic);
                break;
            case HexCreatureSquadModel:
                HexCreature creature = HexDatabase.Instance.GetCreature(modelForView.Uid);
                // The creature's view must be a HexCreatureSquadView or the cast throws; the unit
                // prefab is set before Initialize runs below.
                HexCreatureSquadView squadView = (HexCreatureSquadView)creature.GetView(parent, isStrategic);
                squadView.UnitViewPrefab = creature.TacticalMapUnitPrefab;
                view = squadView;
                break;
            case HexHeroModel:
                view = HexDatabase.Instance.GetHero(modelForView.Uid).GetView(parent, isStrategic);
                break;
            default:
                return null;
            }
            view.Initialize(modelForView);
            return view;
        }
    }
}
