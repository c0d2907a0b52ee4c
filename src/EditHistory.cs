/*
 * Records map-editor changes as steps, each a list of actions, and replays them backwards (Undo)
 * or forwards (Redo) on Block and MapObject instances. Instances are found by their bounds, or by
 * position and name. Callers wrap changes in StartStep/EndStep; nested wraps merge into the
 * outermost step through depth, and StepAddAction appends only while recording. All state is
 * static, and currentStepInd counts the steps currently applied. Undo and Redo set depth to -9999,
 * so a StartStep call made during replay cannot reach depth 1 and start recording.
 */
using UnityEngine;
using System.Collections.Generic;

public class EditHistory : MonoBehaviour
{
	[System.Serializable]
	public class EditAction
	{
		/// <summary>
		/// Cube actions store the minimum and maximum corners. Object actions store a position and
		/// an index into availableObjects. A moved item is recorded as Choose (the old state)
		/// followed by Mod (the new state). SetSel is ignored by Undo and Redo.
		/// </summary>
		public enum ActionType : byte
		{
			AddCube,DelCube,ChooseCube,ModCube,
			AddObj,DelObj,ChooseObj,ModObj,
			SetSel
		}
		public ActionType action;
		public int kind = -1;
		public Vector3 pStart;
		public Vector3 pEnd;
		
		/// <summary>
		/// This constructor leaves pEnd at zero; the corner constructor leaves kind at -1.
		/// </summary>
		public EditAction(ActionType action, Vector3 start, int kind)
		{
			this.action = action;
			this.pStart = start;
			this.kind = kind;
		}
		
		public EditAction(ActionType action, Vector3 start, Vector3 end)
		{
			this.action = action;
			this.pStart = start;
			this.pEnd = end;
		}
	}
	
	[System.Serializable]
	public class EditStep
	{
		public string name = "Unknown Action";
		public List<EditAction> actionList = new List<EditAction>();
		
		public EditStep(string name)
		{
			this.name = name;
		}
	}
	
	public static EditHistory me;
	public static int depth = 0;
	public static bool recording = false;
	public static int currentStepInd = 0;
	public static EditStep startedStep;
	public static List<EditStep> stepList = new List<EditStep>();
	public MapEditor mapedit;
	
	/// <summary>
	/// Statics keep their values across scene loads, so they are reset here. startedStep is left as
	/// it is.
	/// </summary>
	void Awake()
	{
		me = this;
		
		stepList.Clear();
		depth = 0;
		recording = false;
		currentStepInd = 0;
	}
	
	public static void Clear()
	{
		depth = 0;
		recording = false;
		currentStepInd = 0;
		startedStep = new EditStep(string.Empty);
		stepList.Clear();
	}
	
	/// <summary>
	/// Returns 0 when there is nothing to undo, -1 if any action's target was not found (the other
	/// actions are still applied), and 1 otherwise.
	/// </summary>
	public static int Undo()
	{
		if (currentStepInd <= 0)
			return 0;
		
		currentStepInd--;
		depth = -9999;
		
		bool err = false;
		
		Vector3 csb = Vector3.zero;
		Vector3 cse = Vector3.zero;
		int cskind = -1;
		
		// Actions are walked in reverse, so a Mod is seen before the Choose that precedes it.
		for (int i = stepList[currentStepInd].actionList.Count-1; i >= 0; i--)
		{
			EditAction act = stepList[currentStepInd].actionList[i];
			
			if (act.action == EditAction.ActionType.AddCube)
			{
				// delete cube
				bool notFound = true;
				
				foreach (Block cube in Block.list)
				{
					Transform ct = cube.transform;
					// Corners are rebuilt from centre ± half scale and compared with Unity's
					// Vector3 ==, which tolerates tiny differences. For example, centre (1,2,1)
					// with scale (2,4,2) gives (0,0,0)-(2,4,2).
					Vector3 v1 = ct.position-ct.localScale*0.5f;
					Vector3 v2 = ct.position+ct.localScale*0.5f;
					if (v1 == act.pStart && v2 == act.pEnd)
					{
						Destroy(ct.gameObject);
						notFound = false;
						break;
					}
				}
				
				if (notFound)
					err = true;
			}
			
			if (act.action == EditAction.ActionType.DelCube)
			{
				// undelete cube
				GameObject newCube = Instantiate(me.mapedit.blockPrefab, (act.pStart+act.pEnd)*0.5f, Quaternion.identity);
				// The corners are turned back into a centre and a scale: (0,0,0)-(2,4,2) becomes
				// centre (1,2,1) with scale (2,4,2).
				newCube.transform.localScale = act.pEnd-act.pStart;
				newCube.GetComponent<Block>().Init(false);
			}
			
			if (act.action == EditAction.ActionType.ChooseCube)
			{
				// undo choose
				bool notFound = true;
				
				foreach (Block cube in Block.list)
				{
					Transform ct = cube.transform;
					Vector3 v1 = ct.position-ct.localScale*0.5f;
					Vector3 v2 = ct.position+ct.localScale*0.5f;
					if (v1 == csb && v2 == cse)
					{
						ct.position = (act.pStart+act.pEnd)*0.5f;
						cube.resize(act.pEnd-act.pStart);
						notFound = false;
						break;
					}
				}
				
				if (notFound)
					err = true;
			}
			
			if (act.action == EditAction.ActionType.ModCube)
			{
				// Stores the post-change bounds so the ChooseCube seen next can find the cube and
				// restore its earlier bounds.
				csb = act.pStart;
				cse = act.pEnd;
			}
			
			string goname = string.Empty;
			// Objects are matched by the name of the prefab at their kind index.
			if (act.kind >= 0 && act.kind < EditMode.me.availableObjects.Count)
				goname = EditMode.me.availableObjects[act.kind].name;
			
			if (act.action == EditAction.ActionType.AddObj)
			{
				// delete obj
				bool notFound = true;
				
				foreach (MapObject mobj in MapObject.list)
				{
					if (mobj.transform.position == act.pStart && mobj.name.Equals(goname))
					{
						Destroy(mobj.gameObject);
						notFound = false;
						break;
					}
				}
				
				if (notFound)
					err = true;
			}
			
			if (act.action == EditAction.ActionType.DelObj)
			{
				// undelete obj
				if (act.kind >= 0 && act.kind < EditMode.me.availableObjects.Count)
				{
					GameObject newObj = Instantiate(EditMode.me.availableObjects[act.kind], act.pStart, Quaternion.identity);
					newObj.name = EditMode.me.availableObjects[act.kind].name;
				}
			}
			
			if (act.action == EditAction.ActionType.ChooseObj)
			{
				// undo choose
				bool notFound = true;
				
				foreach (MapObject mobj in MapObject.list)
				{
					// Objects are identified by their kind index, looked up from their name,
					// together with their position.
					int newInd = EditMode.getObjectInd(mobj.gameObject.name);
					if (mobj.transform.position == csb && newInd == cskind)
					{
						mobj.transform.position = act.pStart;
						notFound = false;
						break;
					}
				}
				
				if (notFound)
					err = true;
			}
			
			if (act.action == EditAction.ActionType.ModObj)
			{
				csb = act.pStart;
				cskind = act.kind;
			}
		}
		
		depth = 0;
		
		if (err)
		{
			Debug.Log("Error during Undo.");
			
			return -1;
		}
		
		return 1;
	}
	
	public static int Redo()
	{
		// Returns 0 when there is no undone step left to reapply.
		if (currentStepInd >= stepList.Count)
			return 0;
		
		depth = -9999;
		
		bool err = false;
		
		Vector3 csb = Vector3.zero;
		Vector3 cse = Vector3.zero;
		int cskind = -1;
		
		for (int i = 0; i < stepList[currentStepInd].actionList.Count; i++)
		{
			EditAction act = stepList[currentStepInd].actionList[i];
			
			if (act.action == EditAction.ActionType.AddCube)
			{
				// redo adding cube
				GameObject newCube = Instantiate(me.mapedit.blockPrefab, (act.pStart+act.pEnd)*0.5f, Quaternion.identity);
				newCube.transform.localScale = act.pEnd-act.pStart;
				newCube.GetComponent<Block>().Init(false);
			}
			
			if (act.action == EditAction.ActionType.DelCube)
			{
				// redo deleting cube
				bool notFound = true;
				
				foreach (Block cube in Block.list)
				{
					Transform ct = cube.transform;
					Vector3 v1 = ct.position-ct.localScale*0.5f;
					Vector3 v2 = ct.position+ct.localScale*0.5f;
					if (v1 == act.pStart && v2 == act.pEnd)
					{
						Destroy(ct.gameObject);
						notFound = false;
						break;
					}
				}
				
				if (notFound)
					err = true;
			}
			
			if (act.action == EditAction.ActionType.ChooseCube)
			{
				// When walking forward, Choose comes first and supplies the pre-change bounds that
				// the following Mod searches for.
				csb = act.pStart;
				cse = act.pEnd;
			}
			
			if (act.action == EditAction.ActionType.ModCube)
			{
				// redo choose
				bool notFound = true;
				
				foreach (Block cube in Block.list)
				{
					Transform ct = cube.transform;
					Vector3 v1 = ct.position-ct.localScale*0.5f;
					Vector3 v2 = ct.position+ct.localScale*0.5f;
					if (v1 == csb && v2 == cse)
					{
						ct.position = (act.pStart+act.pEnd)*0.5f;
						cube.resize(act.pEnd-act.pStart);
						notFound = false;
						break;
					}
				}
				
				if (notFound)
					err = true;
			}
			
			string goname = string.Empty;
			if (act.kind >= 0 && act.kind < EditMode.me.availableObjects.Count)
				goname = EditMode.me.availableObjects[act.kind].name;
			
			if (act.action == EditAction.ActionType.AddObj)
			{
				// redo adding obj
				if (act.kind >= 0 && act.kind < EditMode.me.availableObjects.Count)
				{
					GameObject newObj = Instantiate(EditMode.me.availableObjects[act.kind], act.pStart, Quaternion.identity);
					newObj.name = EditMode.me.availableObjects[act.kind].name;
				}
			}
			
			if (act.action == EditAction.ActionType.DelObj)
			{
				// redo deleting obj
				bool notFound = true;
				
				foreach (MapObject mobj in MapObject.list)
				{
					if (mobj.transform.position == act.pStart && mobj.name.Equals(goname))
					{
						Destroy(mobj.gameObject);
						notFound = false;
						break;
					}
				}
				
				if (notFound)
					err = true;
			}
			
			if (act.action == EditAction.ActionType.ChooseObj)
			{
				csb = act.pStart;
				cskind = act.kind;
			}
			
			if (act.action == EditAction.ActionType.ModObj)
			{
				// redo choose
				bool notFound = true;
				
				foreach (MapObject mobj in MapObject.list)
				{
					int newInd = EditMode.getObjectInd(mobj.gameObject.name);
					if (mobj.transform.position == csb && newInd == cskind)
					{
						mobj.transform.position = act.pStart;
						notFound = false;
						break;
					}
				}
				
				if (notFound)
					err = true;
			}
		}
		
		// The index advances even if some action failed.
		currentStepInd++;
		depth = 0;
		
		if (err)
		{
			Debug.Log("Error during Redo.");
			return -1;
		}
		
		return 1;
	}
	
	public static void StartStep(string name)
	{
		// Only the outermost call creates a step; names passed to nested calls are ignored.
		depth++;
		if (depth == 1)
		{
			recording = true;
			startedStep = new EditStep(name);
		}
	}
	
	public static void EndStep()
	{
		// When the outermost call ends, a non-empty step is written at currentStepInd and every
		// step beyond it is discarded. For example, with 5 steps undone to 3, a new edit lands at
		// index 3, index 4 is removed, and 4 steps remain. Empty steps are dropped.
		depth--;
		if (depth == 0)
		{
			if (recording && startedStep.actionList.Count > 0)
			{
				if (stepList.Count <= currentStepInd)
					stepList.Add(startedStep);
				else
					stepList[currentStepInd] = startedStep;
				
				currentStepInd++;
				
				// delete paths that are ahead, since this was triggered without undo
				while (stepList.Count > currentStepInd)
					stepList.RemoveAt(stepList.Count-1);
			}
			
			recording = false;
		}
	}
	
	public static void StepAddAction(EditAction.ActionType type, Vector3 start, Vector3 end)
	{
		// Actions arriving outside a StartStep/EndStep pair are silently dropped.
		if (!recording)
			return;
		
		startedStep.actionList.Add(new EditAction(type, start, end));
	}
	
	public static void StepAddAction(EditAction.ActionType type, Vector3 start, int kind)
	{
		if (!recording)
			return;
		
		startedStep.actionList.Add(new EditAction(type, start, kind));
	}
}
