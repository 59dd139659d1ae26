/*
 * Sets up the main-menu scene in Awake. It picks an environment set from the last level count, and
 * applies its atmosphere to the skybox and directional light. It then places a backdrop and two
 * rings of scenery, and recolours the room with the environment's room settings. The reflection
 * probe renders last, so it captures the finished scene against a fog-coloured background.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class MenuEnvironment : MonoBehaviour
{
    [SerializeField]
    EnvironmentPool envPool;
    [SerializeField]
    ReflectionProbe reflectionProbe;
    [SerializeField]
    Light directionalLight;

    [SerializeField]
    GameObject room;

    [SerializeField]
    SceneryPool sceneryPool;
    [SerializeField]
    float sceneryScale;
    [SerializeField]
    float minDist;
    [SerializeField]
    float maxDist;
    [SerializeField]
    float scaleDist;
    [SerializeField]
    float minWidth;
    [SerializeField]
    float maxWidth;
    [SerializeField]
    int count;

    [SerializeField]
    Material backdropMaterial;

    EnvironmentSet env;

    private void Awake()
    {
        env = envPool.Get(Session.LastLevelCount);
        EnvironmentGenerator.UpdateMenuSkybox(env.atmosphere, RenderSettings.skybox, directionalLight);

        PlaceScenery();

        RScenery.UpdateMaterial(room, env.roomEnv, 1f);

        reflectionProbe.clearFlags = ReflectionProbeClearFlags.SolidColor;
        reflectionProbe.backgroundColor = RenderSettings.fogColor;
        // The probe renders once, after the scenery and room materials are in place; later changes
        // would not appear in reflections.
        reflectionProbe.RenderProbe();
    }

    void PlaceScenery()
    {
        // Without a scenery pool, neither the backdrop nor the scenery rings are created.
        if (!sceneryPool) return;
        Transform holder = new GameObject("Scenery").transform;
        holder.SetParent(transform, false);

        // The backdrop gets a random yaw, then is stretched three times wider and 1.5 times
        // taller.
        GameObject backdrop = Instantiate(env.backdrop, new Vector3(138, 17, 0), Quaternion.Euler(0, (float)UnityEngine.Random.Range(0, 360), 0));
        backdrop.transform.localScale = Vector3.Scale(backdrop.transform.localScale, new Vector3(3, 1.5f, 3));

        List<Scenery> scenery = new List<Scenery>();
        // Only the scenery types, the table's keys, are passed on.
        foreach (var element in sceneryPool.GetTable().Elements)
        {
            scenery.Add(element.Key);
        }
        // Two rings of scenery surround the menu at distances 100 and 50.
        Backdrop.Surround(transform, 100, scenery, backdropMaterial);
        Backdrop.Surround(transform, 50, scenery, backdropMaterial);

        Vector3 spawnPos = directionalLight.transform.rotation * Vector3.back * 2000;
        Vector3 endPos = Camera.main.transform.position - spawnPos;
        RaycastHit[] r = Physics.SphereCastAll(spawnPos, 2, endPos);
    }
}
