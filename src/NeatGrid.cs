/*
 * Splits a box of size gridSize, centred on the object's position, into gridX by gridY by gridZ
 * cells, and converts between world positions, flat cell indices and cell bounds. OnEnable and
 * Update (also run in the editor) refresh the cached position, cell size and bounds, so the
 * evaluate methods use values from the last refresh. Indices run x fastest, then y, then z.
 */
using System;
using UnityEngine;


[ExecuteInEditMode ()]
public class NeatGrid : MonoBehaviour
{
    [HideInInspector]
    public GridCell[] gridCells;
    public int selectedCell;
    public int gridX = 3;
    public int gridY = 3;
    public int gridZ = 3;
    public Vector3 gridSize = new Vector3( 10, 10, 10 );

    private Transform _transform;
    private Vector3 _fieldPosition;
    private Vector3 _cellSize;
    private Bounds  _fieldBounds;
    private int _totalCells;

    private void OnEnable ()
    {
        _transform = this.transform;
        _fieldPosition = _transform.position;

        SetFieldCells();
    }

    private void Update ()
    {
        _fieldPosition = _transform.position;

        SetFieldCells();
    }

    private void
    SetFieldCells ()
    {
        // Clamping to 1..100 keeps the divisions below from being by zero and caps the array at a
        // million cells.
        gridX = Mathf.Clamp( gridX, 1, 100 );
        gridY = Mathf.Clamp( gridY, 1, 100 );
        gridZ = Mathf.Clamp( gridZ, 1, 100 );

        _cellSize = new Vector3(gridSize.x/gridX, gridSize.y/gridY, gridSize.z/gridZ);

        _fieldBounds = new Bounds( _fieldPosition, gridSize );
        _totalCells = GetTotalCells();

        // The array is only replaced when the cell count changes, and a new array drops every
        // existing cell.
        if (gridCells == null || gridCells.Length != _totalCells) {
            gridCells = new GridCell[_totalCells];
        }
    }

    public int
    GetTotalCells ()
    {
        return gridX*gridY*gridZ;
    }

    public bool
    ContainsWithinField ( Vector3 position )
    {
        return _fieldBounds.Contains( position );
    }

    private int
    GetRow ( int index )
    {
        // Example for a 3x3x3 grid: index 14 gives column 2, row 1, depth 1.
        return (index/gridX) % gridY;
    }

    private int
    GetColumn ( int index )
    {
        return index % gridX;
    }

    private int
    GetDepth ( int index )
    {
        return index / (gridX*gridY);
    }

    public int
    EvaluateCellIndexFromPosition ( Vector3 position )
    {
        if (!ContainsWithinField( position )) {
            return -1;
        }

        // Shifts the point so the box's minimum corner becomes the origin.
        position += gridSize*0.5f - _fieldPosition;

        // Min keeps a point on the upper face, which Bounds.Contains accepts, from yielding index
        // gridX.
        int x = Mathf.Min( (int)(position.x/_cellSize.x), gridX - 1 );
        int y = Mathf.Min( (int)(position.y/_cellSize.y), gridY - 1 );
        int z = Mathf.Min( (int)(position.z/_cellSize.z), gridZ - 1 );
 
        return y*(gridX) + x + (gridX*gridY)*z;
 
    }

    public Vector3
    EvaluateCellPositionFromIndex ( int index )
    {
        // Out-of-range indices, including -1, snap to the first or last cell.
        index = Mathf.Clamp( index, 0, _totalCells - 1 );

        int row = GetRow( index );
        int column = GetColumn( index );
        int depth = GetDepth( index );

        // Example: size 10 over 3 cells gives 3.33 per cell, so column 0 centres 3.33 below the
        // field position.
        Vector3 offset = gridSize*0.5f - _cellSize*0.5f - _fieldPosition;

        float posX = (column*_cellSize.x) - offset.x;
        float posY = (row*_cellSize.y) - offset.y;
        float posZ = (depth*_cellSize.z) - offset.z;
        return new Vector3(posX, posY, posZ);
    }

    public Bounds
    EvaluateCellBoundsFromIndex ( int index )
    {
        Vector3 cellPosition = EvaluateCellPositionFromIndex( index );

        return new Bounds(cellPosition, _cellSize);
    }

	private void
	OnDrawGizmos ()
	{
        if (gridCells == null || gridCells.Length != GetTotalCells()) {
            return;
        }

        Vector3 cellSize = new Vector3(gridSize.x/gridX, gridSize.y/gridY, gridSize.z/gridZ);

        Gizmos.color = new Color(1, 1, 1, 0.1f);
        for (int i = 0; i < gridCells.Length; ++i) {
            GridCell cell = gridCells[i];
            // Unassigned cells are skipped, so a freshly resized array draws nothing.
            if (cell == null) {
                continue;
            }

            Vector3 position = EvaluateCellPositionFromIndex( i );

            Gizmos.DrawWireCube(position, cellSize);
        }

        // Selected cell
        Gizmos.color = Color.red;
        Vector3 selectedCellPosition = EvaluateCellPositionFromIndex( selectedCell );
        Gizmos.DrawWireCube(selectedCellPosition, cellSize*0.95f);
	}

}
