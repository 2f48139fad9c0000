// Stand-in for Rewired's controller maps: ControllerMap (its action-to-element bindings), ActionElementMap,
// ElementAssignment and their enums. No binding is read from a device here.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum Pole { Positive = 0, Negative = 1 }
    public enum AxisRange { Full = 0, Positive = 1, Negative = 2 }
    public enum ElementAssignmentType { RawKey }

    public struct ElementAssignment
    {
        public ElementAssignmentType type;
        public int elementMapId;
        public int elementIdentifierId;
        public AxisRange axisRange;
        public KeyCode keyboardKey;
        public Pole axisContribution;
        public int actionId;
    }

    public sealed class ActionElementMap
    {
        public int id { get; internal set; }
        internal KeyCode keyCode;

        public int actionId { get; set; }
        public Pole axisContribution { get; set; }
        public AxisRange axisRange { get; set; }
        public int elementIdentifierId { get; set; }
        public ControllerMap controllerMap { get; internal set; }
    }

    public class ControllerMap
    {
        private static int lastId;
        private readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

        internal ControllerMap(int categoryId) { id = ++lastId; this.categoryId = categoryId; }

        public int id { get; }
        internal int categoryId { get; }
        internal bool enabled = true;

        public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId) => elementMaps.FindAll(m => m.actionId == actionId);

        // Replaces the binding with the assignment's elementMapId, or adds a new one.
        public bool ReplaceOrCreateElementMap(ElementAssignment elementAssignment)
        {
            var map = elementMaps.Find(m => m.id == elementAssignment.elementMapId);
            if (map == null) elementMaps.Add(map = new ActionElementMap { id = ++lastId, controllerMap = this });
            map.actionId = elementAssignment.actionId;
            map.axisContribution = elementAssignment.axisContribution;
            map.axisRange = elementAssignment.axisRange;
            map.elementIdentifierId = elementAssignment.elementIdentifierId;
            map.keyCode = elementAssignment.keyboardKey;
            // Always true in this stub, which makes no checks; Rewired returns false when the
            // assignment can't be made.
            return true;
        }
    }
}
