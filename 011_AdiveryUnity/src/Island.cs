/*
 * Holds the decorations list that decoration placement checks spacing against.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;


    public class Island : MonoBehaviour
    {
        public List<GameObject> decorations;
    }
