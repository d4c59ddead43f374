/*
 * Serializable step entity: its id, type and prerequisite step ids, plus runtime activation state.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[System.Serializable]
public class StepEntityModel
{
    public string id;
    public List<string> conditionSteps;
    public StepType type;
    
    public bool activated;
    public int collisionCount;
}
