// placeholders, being replaced
using UnityEngine;
