% Integrity checks for the tower, loaded into the global knowledge base at start.
